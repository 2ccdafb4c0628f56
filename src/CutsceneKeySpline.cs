/*
 * Moves the object's local position along a cubic Hermite curve from _startPos to _endPos, with
 * _m0 and _m1 as the tangents at the two ends.
 */
using UnityEngine;

public class CutsceneKeySpline : CutsceneKeyInterpolBase
{
    [SerializeField]
    Vector3 _startPos = Vector3.zero;
    [SerializeField]
    Vector3 _m0 = Vector3.zero;

    [SerializeField]
    Vector3 _endPos = Vector3.zero;
    [SerializeField]
    Vector3 _m1 = Vector3.zero;

    Vector3 GetPos(float t)
    {
        float t2 = t * t;
        float t3 = t2 * t;

        // The four Hermite basis weights; at t=0 only s is 1, which gives _startPos, and at t=1
        // only e is 1, which gives _endPos.
        float s = 2.0f * t3 - 3.0f * t2 + 1;
        float tangentStart = t3 - 2.0f * t2 + t;

        float e = -2.0f * t3 + 3.0f * t2;
        float tangentEnd = t3 - t2;

        return (s * _startPos) + (tangentStart * _m0) + (e * _endPos) + (tangentEnd * _m1);
    }

    protected override void DoUpdate (float t)
    {
        transform.localPosition = GetPos(t);
    }
}
