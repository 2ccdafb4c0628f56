/*
 * Tints the material of type _matType on the graphics from EffectData. Over _time seconds it
 * animates the tint strength along _curve, and the colour along _ramp when _useRamp is set, then
 * stops the tint on disable.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Quick/Quick material color effect")]
public class QuickMaterialColorEffect : BaseQuickEffect, IUpdatable {

	[SerializeField]
	private GraphicsMaterialType _matType = GraphicsMaterialType.Outlines;
	[SerializeField]
	private int _colorPrio;
	[SerializeField]
	private Color _color = Color.white;
	[SerializeField]
	private Gradient _ramp;
	[SerializeField]
	private bool _useRamp;
	[SerializeField]
	private float _time;
	[SerializeField]
	private AnimationCurve _curve;

	private float timer;
	private float timeScale;
	
	private MaterialColorer colorer;

	void IUpdatable.UpdateObject() {
		timer -= Time.deltaTime;
		// Example: _time 2 with 0.5 s left gives t = 1 - 0.25 = 0.75.
		float t = 1f - Mathf.Max(timer * timeScale);
		colorer.Mu = _curve.Evaluate(t);
		if (_useRamp) {
			// Without the ramp the colour stays at _color and only Mu changes.
			colorer.Color = _ramp.Evaluate(t);
		}
		if (timer <= 0) {
			Disable();
		}
	}

	protected override void DoEnable(EffectData data) {
		if (data.graphics != null) {
			MaterialAffector affector = data.graphics.GetAffector(_matType);
			if (affector != null) {
				Color startCol = _useRamp ? _ramp.Evaluate(0f) : _color;
				colorer = affector.AffectColor(startCol, _colorPrio, _curve.Evaluate(0f));
				timer = _time;
				timeScale = 1f / timer;
				return;
			}
		}
		// Missing graphics or a missing affector ends the effect at once.
		Disable();
	}

	protected override void DoDisable() {
		if (colorer != null) {
			colorer.Stop();
			colorer = null;
		}
	}
}
