/*
 * Moves a transform's local position in a straight line from _startPos to _endPos as t goes from 0
 * to 1. With no target assigned, Awake uses the object's own transform.
 */
using UnityEngine;

public class CutsceneKeyPos : CutsceneKeyInterpolBase
{
    [SerializeField]
    Transform _target = null;
    [SerializeField]
    Vector3 _startPos = Vector3.zero;
    [SerializeField]
    Vector3 _endPos = Vector3.zero;

    void Awake()
    {
        if(_target == null)
        {
            _target = transform;
        }
    }

    protected override void DoUpdate (float t)
    {
        // Vector3.Lerp clamps t, so values outside 0-1 hold the end points.
        _target.localPosition = Vector3.Lerp(_startPos, _endPos, t);
    }
}
