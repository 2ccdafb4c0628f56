/*
 * Each frame for _time seconds, samples the three curves at normalized time and pushes the result
 * to the rumble controller. Each push is tagged with this effect, so one frame holds one entry per
 * effect.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Quick/Rumble quick effect")]
public class RumbleQuickEffect : BaseQuickEffect, IUpdatable {

	[SerializeField]
	private float _time;
	[SerializeField]
	private AnimationCurve _xCurve;
	[SerializeField]
	private AnimationCurve _yCurve;
	[SerializeField]
	private AnimationCurve _scaleCurve;
	
	private float timer;

	void IUpdatable.UpdateObject() {
		timer -= Time.deltaTime;
		
		IRumbleController controller = RumbleController.Instance;
		
		// Example: _time 0.5 with 0.25 s left samples at t 0.5.
		float t = 1f - Mathf.Clamp01(timer / _time);
		controller.PushRumbleData(RumbleController.GenerateData(_xCurve, _yCurve, _scaleCurve, t), this);
		
		if (timer <= 0) {
			Disable();
		}
	}
	
	protected override void DoEnable(EffectData data) {
		timer = _time;
	}

	protected override void DoDisable() {
	}
}
