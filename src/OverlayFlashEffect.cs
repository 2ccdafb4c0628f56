/*
 * Finds the SimpleColorFader tagged _faderTag and pushes a colour request at _colorPrio. Over
 * _time seconds it drives the colour from _colors and the strength from _muCurve, then stops the
 * request on disable.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Quick/Overlay flash effect")]
public class OverlayFlashEffect : BaseQuickEffect, IUpdatable {

	[SerializeField]
	private string _faderTag = "effectFader";
	[SerializeField]
	private float _time = 1f;
	[SerializeField]
	private Gradient _colors;
	[SerializeField]
	private AnimationCurve _muCurve;
	[SerializeField]
	private int _colorPrio;
	
	private MaterialColorer colorer;
	private float timer;

	void IUpdatable.UpdateObject() {
		timer -= Time.deltaTime;
		// Example: _time 1 with 0.25 s left gives t 0.75.
		float t = 1f - Mathf.Max(0f, timer / _time);
		colorer.Color = _colors.Evaluate(t);
		colorer.Mu = _muCurve.Evaluate(t);
		if (timer <= 0) {
			Disable();
		}
	}

	protected override void DoEnable(EffectData data) {
		SimpleColorFader f = SimpleColorFader.GetFaderByTag(_faderTag);
		if (f != null) {
			timer = _time;
			colorer = f.GetAffector().AffectColor(_colors.Evaluate(0f), _colorPrio, _muCurve.Evaluate(0f));
		} else {
			// Without a matching fader the effect ends at once.
			Disable();
		}
	}

	protected override void DoDisable() {
		if (colorer != null) {
			colorer.Stop();
			colorer = null;
		}
	}
}
