/*
 * Sets every clip of the Animation to one shared starting phase on Start, so copies of the object
 * do not animate in lockstep. The phase comes from the world position dotted with `_posScale` and
 * wrapped to 0..1, or from a random value when the scale is near zero.
 */
using System;
using UnityEngine;

public class AnimationRandomizer : MonoBehaviour {
    [SerializeField]
    private Animation _anim;
    [SerializeField]
    private Vector3 _posScale = Vector3.zero;
    private void Start() {
        if (this._anim == null) {
            this._anim = base.GetComponent<Animation>();
        }

        float time;
        if (this._posScale.sqrMagnitude > 0.00001f) {
            var position = base.transform.position;
            // For example, position (2.3, 5, 0) with scale (1, 0, 0) gives Repeat(2.3, 1) = 0.3,
            // so nearby objects get smoothly varying phases.
            time = Mathf.Repeat(position.x * this._posScale.x + position.y * this._posScale.y + position.z * this._posScale.z, 1f);
        } else {
            time = UnityEngine.Random.value;
        }

        foreach (AnimationState animationState in this._anim) {
            animationState.normalizedTime = time;
        }
    }
}
