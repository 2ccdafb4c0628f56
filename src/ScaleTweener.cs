/*
 * Scales the object between a shrunken scale and its starting scale according to tween progress.
 */
using UnityEngine;

public class ScaleTweener : ObjectTweener {
    [SerializeField]
    private float _scaleOutFactor = 0.01f;

    private Vector3 startScale;
    private Vector3 startFadeScale;
    private Vector3 targetFadeScale;
    private Transform realTrans;

    protected override void Awake() {
        base.Awake();
        realTrans = transform;
        startScale = realTrans.localScale;
        targetFadeScale = startScale;
        startFadeScale = startScale * _scaleOutFactor;
    }   

    protected override void UpdateTween(float dt, float mu, bool tweenIn) {
        // Unclamped: with scale 1 and factor 0.01, mu 0 gives 0.01 and mu 0.5 gives 0.505.
        realTrans.localScale = startFadeScale + (targetFadeScale - startFadeScale) * mu;
    }
}
