/*
 * Starts a TimeScaler request at _timeScale for _scaleTime with priority _scalePrio, using the
 * curve overload only when _scaleCurve has keys, then disables itself at once.
 */
using UnityEngine;

public class TimeScaleEffect : BaseQuickEffect {
	[SerializeField]
	private AnimationCurve _scaleCurve;
	[SerializeField]
	private int _scalePrio;
	[SerializeField]
	private float _timeScale = 1f;
	[SerializeField]
	private float _scaleTime = 1f;

	protected override void DoEnable(EffectData data) {
		if (_scaleCurve.keys.Length == 0) {
			TimeScaler.Instance.StartScale(_timeScale, _scaleTime, _scalePrio);
		} else {
			TimeScaler.Instance.StartScale(_timeScale, _scaleTime, _scalePrio, _scaleCurve);
		}
		Disable();
	}

	protected override void DoDisable() {
	}
}
