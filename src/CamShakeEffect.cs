/*
 * Starts a camera shake on the shaker looked up by _shakerId and then disables itself right away,
 * so the effect itself lasts a single enable. An amplitude curve that is unset or has no keys is
 * passed as null.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Quick/Cam shake effect")]
public class CamShakeEffect : BaseQuickEffect {
	[SerializeField] string _shakerId;
	[SerializeField] AnimationCurve _ampCurve;
	[SerializeField] float _time = 1;
	[SerializeField] float _freq = 1;
	[SerializeField] float _amp = 1;

	protected override void DoEnable(EffectData data) {
		CameraShaker shaker = CameraShaker.GetShakerById(_shakerId, true);
		if(shaker != null) {
			if(_ampCurve == null || _ampCurve.keys.Length == 0) {
				shaker.StartShake(_freq, _amp, _time, null);
			} else {
				shaker.StartShake(_freq, _amp, _time, _ampCurve);
			}
		}
		Disable();
	}

	protected override void DoDisable() {
	}
}
