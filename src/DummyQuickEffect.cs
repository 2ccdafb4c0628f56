/*
 * Disables itself as soon as it is enabled, so playing it has no lasting effect.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Quick/Dummy Quick Effect")]
public class DummyQuickEffect : BaseQuickEffect {
	protected override void DoEnable(EffectData data) {
		Disable();
	}

	protected override void DoDisable() {
	}
}
