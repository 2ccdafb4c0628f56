/*
 * Overrides a texture on the target's graphics through a material affector until the effect ends.
 * It first asks the graphics for an alternate texture named by _altTex and falls back to
 * _fallbackTex and _fallbackValue when none is found. With no affector or no texture it clears the
 * target, so the next update disables the effect. Stop only clears the target, so the disable
 * happens on the following update.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Base/Material texture effect")]
public class MaterialTextureEffect : BaseEffect {
	[SerializeField]
	private GraphicsMaterialType _matType = GraphicsMaterialType.Outlines;
	[SerializeField]
	private int _prio;
	[SerializeField]
	private string _altTex;
	[SerializeField]
	private string _fallbackValue = "_MainTex";
	[SerializeField]
	private Texture2D _fallbackTex;
	private Transform target;
	private MaterialTexturer texturer;

	protected override void DoEnable(EffectData data) {
		target = data.target;
		var gr = data.graphics;
		if (gr == null) {
			target = null;
			return;
		}
		var affecter = gr.GetAffector(_matType);
		string setTo;
		var tex = gr.GetAltTexture(_altTex, out setTo);
		if (tex == null) {
			tex = _fallbackTex;
			setTo = _fallbackValue;
		}
		if (affecter != null && tex != null) {
			texturer = affecter.AffectTexture(tex, setTo, _prio);
		} else {
			target = null;
		}
	}

	protected override void DoStop() {
		target = null;
	}

	protected override void DoDisable() {
		if (texturer != null) {
			texturer.Stop();
			texturer = null;
		}
	}

	protected override void DoUpdate() {
		if (target == null || !target.gameObject.activeInHierarchy) {
			Disable();
		}
	}
}
