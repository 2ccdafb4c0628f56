/*
 * Tints the target's graphics through a material affector, blended by the colorer's Mu weight.
 * With a fade time, Mu ramps from 0 to 1 on enable and back to 0 after Stop, and the effect then
 * disables. With _loop, _loopCurve replays over each fade period and one more full cycle plays
 * after Stop. Without a fade time, Mu jumps to 1 and Stop disables at once.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Base/Material color effect")]
public class MaterialColorEffect : BaseEffect {
	[SerializeField]
	private GraphicsMaterialType _matType = GraphicsMaterialType.Outlines;
	[SerializeField]
	private int _colorPrio;
	[SerializeField]
	private Color _color = Color.white;
	[SerializeField]
	private float _fadeTime;
	[SerializeField]
	private bool _loop;
	[SerializeField]
	private AnimationCurve _loopCurve;
	private float timeScale = 1f;
	private Transform target;
	private MaterialColorer colorer;
	private float timer;
	private bool doFade;
	private bool fadeIn = true;

	protected override void DoEnable(EffectData data) {
		target = data.target;
		if (data.graphics == null) {
			target = null;
			return;
		}
		var affecter = data.graphics.GetAffector(_matType);
		if (affecter != null) {
			colorer = affecter.AffectColor(_color, _colorPrio, 0f);
			if (_fadeTime <= 0f) {
				colorer.Mu = 1f;
				doFade = false;
				return;
			}
			timeScale = 1f/_fadeTime;
			timer = _fadeTime;
			doFade = fadeIn = true;
			return;
		}
		target = null;
	}

	protected override void DoStop() {
		if (_fadeTime <= 0f) {
			Disable();
			return;
		}
		doFade = true;
		fadeIn = false;
		timer = _fadeTime;
		timeScale = 1f/_fadeTime;
	}

	protected override void DoDisable() {
		if (colorer != null) {
			colorer.Stop();
		}
		colorer = null;
	}

	protected override void DoUpdate() {
		if (target == null || !target.gameObject.activeInHierarchy) {
			Disable();
			return;
		}
		if (_loop) {
			timer -= Time.deltaTime;
			// Loop progress runs from 0 to 1 over _fadeTime; with a 2-second period and 0.5 s
			// left, the curve is sampled at 0.75.
			var mu = 1f - Mathf.Max(0f, timer*timeScale);
			colorer.Mu = _loopCurve.Evaluate(mu);
			if (timer <= 0f) {
				if (doFade && !fadeIn) {
					doFade = false;
					Disable();
				} else {
					timer = _fadeTime;
				}
			}
		} else if (doFade) {
			timer -= Time.deltaTime;
			// Mu is the remaining fraction, inverted when fading in; 1.5 s into a 2 s fade-in
			// gives 0.75.
			var mu = Mathf.Max(0f, timer*timeScale);
			if (fadeIn) {
				mu = 1f - mu;
			}
			colorer.Mu = mu;
			if (timer <= 0f) {
				doFade = false;
				if (!fadeIn) {
					Disable();
				}
			}
		}
	}
}
