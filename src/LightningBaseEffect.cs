/*
 * Draws lightning from the target's position at enable time to its current position: every
 * _boltTime seconds it starts a bolt between the two points and stops it at once, and Stop emits a
 * final bolt before disabling. The first late update after enable fires at once because timer
 * starts at zero.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Base/Lightning base effect")]
public class LightningBaseEffect : BaseEffect, ILateUpdatable {
	[SerializeField]
	private Lightning _lightning;
	[SerializeField]
	private float _scale = 1f;
	[SerializeField]
	private float _boltTime = 0.25f;
	[SerializeField]
	private bool _scalePower;
	private Vector3 startP;
	private Transform target;
	private float currScale;
	private float timer;

	void ILateUpdatable.LateUpdateObject() {
		if (target == null) {
			return;
		}
		timer -= Time.deltaTime;
		if (timer <= 0f) {
			timer = _boltTime;
			CreateLightning();
		}
	}

	protected override void DoEnable(EffectData data) {
		var scale = _scale;
		if (_scalePower) {
			scale *= data.power;
		}
		var pos = data.target.position;
		startP = pos;
		currScale = scale;
		target = data.target;
		timer = 0f;
	}

	protected override void DoStop() {
		if (target != null) {
			CreateLightning();
		}
		Disable();
	}

	protected override void DoDisable() {
	}

	protected override void DoUpdate() {
		if (target != null && target.gameObject.activeInHierarchy) {
			return;
		}
		target = null;
		Stop();
	}

	private void CreateLightning() {
		var end = target.position;
		// No bolt is made when the ends are within about 0.32 units of each other (squared
		// distance 0.1).
		if ((end - startP).sqrMagnitude <= 0.1f) {
			return;
		}
		var lgt = LightningFactory.Instance.StartLightning(_lightning, startP, end, currScale);
		lgt.Stop();
	}
}
