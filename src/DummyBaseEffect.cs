/*
 * Effect with no behaviour beyond the shared sound and quick effects; Stop disables it at once.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Base/Dummy base effect")]
public class DummyBaseEffect : BaseEffect {
	protected override void DoEnable(EffectData data) {
	}

	protected override void DoStop() {
		Disable();
	}

	protected override void DoDisable() {
	}

	protected override void DoUpdate() {
	}
}
