/*
 * Plays an animation when the item component is activated; applying the item has no effect.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Item/Comps/Animating item")]
public class AnimatingItem : ItemComponent {
	[SerializeField]
	Animation _animator;
	[SerializeField]
	EntityAnimator _entityAnim;
	[SerializeField]
	string _anim;

	protected override void DoEnable (Item forItem) {
		// When no Animation is assigned, the first one found on this object or its children is
		// used, so an unset field can still play something.
		if (_animator == null) {
			_animator = GetComponentInChildren<Animation> ();
		}
	}

	protected override void DoActivate () {
		// An EntityAnimator, if assigned, takes precedence. With a plain Animation, an empty clip
		// name plays its default clip instead.
		if (_entityAnim != null) {
			_entityAnim.PlayAnim (_anim, 0);
		} else if (_animator != null) {
			if (!string.IsNullOrEmpty (_anim)) {
				_animator.Play (_anim);
			} else {
				_animator.Play ();
			}
		}
	}

	protected override void DoApply (Entity toEntity, bool fast) {
	
	}
}
