/*
 * Pushes controller rumble on every update, sampling the x, y and scale curves at the current
 * position within a repeating loop of _loopTime seconds. After Stop, the magnitude fades linearly
 * to zero over _fadeTime and the effect then disables; with a fade time of 1, half a second after
 * Stop the magnitude is halved.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Base/Rumble effect")]
public class RumbleEffect : BaseEffect {
	[SerializeField]
	private float _fadeTime;
	[SerializeField]
	private float _loopTime = 1f;
	[SerializeField]
	private AnimationCurve _xCurve;
	[SerializeField]
	private AnimationCurve _yCurve;
	[SerializeField]
	private AnimationCurve _scaleCurve;
	private float timer;
	private float fadeTimer;
	private bool fade;

	protected override void DoEnable(EffectData data) {
		timer = 0f;
		fadeTimer = _fadeTime;
		fade = false;
	}

	protected override void DoStop() {
		fade = true;
	}

	protected override void DoDisable() {
	}

	protected override void DoUpdate() {
		timer = Mathf.Repeat(timer + Time.deltaTime, _loopTime);
		var mu = timer/_loopTime;
		var done = false;
		var rumbleData = RumbleController.GenerateData(_xCurve, _yCurve, _scaleCurve, mu);
		if (fade) {
			fadeTimer -= Time.deltaTime;
			rumbleData.magnitude *= Mathf.Clamp01(fadeTimer/_fadeTime);
			if (fadeTimer <= 0f) {
				done = true;
			}
		}
		RumbleController.Instance.PushRumbleData(rumbleData, this);
		if (done) {
			Disable();
		}
	}
}
