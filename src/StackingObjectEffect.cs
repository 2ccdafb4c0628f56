/*
 * Places an object above the target at an offset taken from a tag, which a holder component on the
 * target (added if missing) gives out for a requested height of _height. The position is refreshed
 * each late update. Stop plays an optional out animation, then releases the tag and disables once
 * the animation ends. With no out animation, the tag is released at once and the next update
 * disables the effect.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Base/Stacking object effect")]
public class StackingObjectEffect : BaseEffect, ILateUpdatable {
	[SerializeField]
	private float _height = 0.25f;
	[SerializeField]
	private Animation _anim;
	[SerializeField]
	private string _inAnim;
	[SerializeField]
	private string _outAnim;
	private Transform target;
	private StackingObjectHolder.Tag holderTag;
	private bool isStopped;

	void ILateUpdatable.LateUpdateObject() {
		if (target != null && target.gameObject.activeInHierarchy && holderTag != null) {
			transform.position = target.position + Vector3.up*holderTag.Offset;
		}
	}

	protected override void DoEnable(EffectData data) {
		isStopped = false;
		target = data.target;
		var holder = GameObjectUtility.GetOrAddComponent<StackingObjectHolder>(target.gameObject);
		holderTag = holder.GetTag(_height);
		if (_anim != null && !string.IsNullOrEmpty(_inAnim)) {
			_anim.Play(_inAnim);
		}
	}

	private void ClearHolder() {
		var tag = holderTag;
		holderTag = null;
		if (tag != null) {
			tag.Stop();
		}
	}

	protected override void DoStop() {
		isStopped = true;
		if (_anim == null || string.IsNullOrEmpty(_outAnim)) {
			ClearHolder();
		} else {
			_anim.Play(_outAnim);
		}
	}

	protected override void DoDisable() {
	}

	protected override void DoUpdate() {
		if (holderTag == null) {
			Disable();
		} else if (isStopped) {
			if (!_anim.isPlaying) {
				ClearHolder();
				Disable();
			}
		} else if (target == null || !target.gameObject.activeInHierarchy) {
			Stop();
		}
	}
}
