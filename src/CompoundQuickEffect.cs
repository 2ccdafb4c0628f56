/*
 * Plays each effect in _effects through the owning factory with the same EffectData, then disables
 * itself at once; a null array just disables.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Quick/Compound quick effect")]
public class CompoundQuickEffect : BaseQuickEffect {

	[SerializeField]
	private BaseQuickEffect[] _effects;

	protected override void DoEnable(EffectData data) {
		if (_effects != null) {
			for (int i = 0; i < _effects.Length; i++) {
				owningFactory.PlayQuickEffect(_effects[i], data);
			}
		}
		Disable();
	}

	protected override void DoDisable() {
	}
}
