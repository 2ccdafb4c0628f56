/*
 * Runs a continuous camera shake on the shaker found by _shakerId for as long as the effect lives.
 * A missing shaker disables the effect at once, and Stop or a lost or inactive target ends it
 * through Disable, which stops the shake tag.
 */
using UnityEngine;

public class ContCamShakeEffect : BaseEffect {
	[SerializeField]
	private string _shakerId;
	[SerializeField]
	private float _freq = 1f;
	[SerializeField]
	private float _amp = 1f;

	private CameraShaker.ShakeTag shakeTag;
	private Transform target;

	protected override void DoEnable(EffectData data) {
		target = data.target;
		var shaker = CameraShaker.GetShakerById(_shakerId);
		if (shaker != null) {
			shakeTag = shaker.StartContShake(_freq, _amp);
			return;
		}
		Disable();
	}

	protected override void DoStop() {
		Disable();
	}

	protected override void DoDisable() {
		if (shakeTag != null) {
			shakeTag.Stop();
			shakeTag = null;
		}
	}

	protected override void DoUpdate() {
		if (target == null || !target.gameObject.activeInHierarchy) {
			Stop();
		}
	}

	protected override void DoSetPower(float value) {
		shakeTag.SetScale(value);
	}
}
