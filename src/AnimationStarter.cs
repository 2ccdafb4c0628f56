/*
 * Plays the clip named `_anim` on Start through an EntityAnimator or a legacy Animation, and can
 * give the clip a random starting phase. When both are set, the animator is used. Awake searches
 * the children for an Animation only when neither reference was assigned.
 */
using System;
using UnityEngine;

public class AnimationStarter : MonoBehaviour {
    [SerializeField]
    private EntityAnimator _animator;
    [SerializeField]
    private Animation _animation;
    [SerializeField]
    private string _anim;
    [SerializeField]
    private bool _randomize;
    private void Awake() {
        if (this._animation == null && this._animator == null) {
            this._animation = base.GetComponentInChildren<Animation>();
        }
    }


    private void Start() {
        if (this._animator != null) {
            EntityAnimator.AnimatorState state = this._animator.PlayAnim(this._anim);
            // The random phase is applied only to a state that PlayAnim actually returned.
            if (this._randomize && state != null) {
                state.timeValue = UnityEngine.Random.value;
            }
        } else if (this._animation != null) {
            this._animation.Play(this._anim);
            if (this._randomize) {
                // Indexing by name returns the state of the clip just played, or null when no clip
                // with that name is on the component.
                AnimationState animationState = this._animation[this._anim];
                if (animationState != null) {
                    animationState.normalizedTime = UnityEngine.Random.value;
                }
            }
        }
    }
}
