/*
 * Fades colors during a tween. Each entry passes tween progress through its in or out curve and
 * lerps between its start and end colors on a ColorTarget.
 */
using System;
using UnityEngine;

public class ColorTweener : ObjectTweener {
    [Serializable]
    public class ColorData {
        public ColorTarget target;

        public Color start;
        public Color end;

        public AnimationCurve inCurve;
        public AnimationCurve outCurve;

        /// <summary>
        /// Example: if the curve returns 0.25, the color is a quarter of the way from start to end.
        /// Entries without a target are skipped.
        /// </summary>
        public void Update(float mu, bool tweenIn) {
            if(target != null) {
                AnimationCurve curve = tweenIn ? inCurve : outCurve;
                mu = curve.Evaluate(mu);
                target.SetColor(Color.Lerp(start, end, mu));
            }
        }
    }

    [SerializeField]
    private ColorData[] _data;

    protected override void UpdateTween(float dt, float mu, bool tweenIn) {
        if(_data != null) {
            for(int i = 0; i < _data.Length; i++) {
                _data[i].Update(mu, tweenIn);
            }
        }
    }
}
