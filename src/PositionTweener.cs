/*
 * Slides the object from its starting local position by a fixed offset, with the tweener's
 * progress shaped by a curve.
 */
using UnityEngine;

public class PositionTweener : ObjectTweener {
    [SerializeField]
    private AnimationCurve _curve;

    [SerializeField]
    private Vector3 _targetOffset = Vector3.zero;

    private Vector3 startPos;
    private Vector3 targetPos;
    private Transform realTrans;

    void Start() {
        if(realTrans == null) {
            realTrans = transform;
            startPos = realTrans.localPosition;
            targetPos = startPos + _targetOffset;
        }
    }

    /// <summary>
    /// Captures the start position if a tween runs before Start; Lerp clamps any curve overshoot.
    /// </summary>
    protected override void UpdateTween(float dt, float mu, bool tweenIn) {
        if(realTrans == null) {
            Start();
        }

        float t = _curve.Evaluate(mu);
        realTrans.localPosition = Vector3.Lerp(startPos, targetPos, t);
    }


}
