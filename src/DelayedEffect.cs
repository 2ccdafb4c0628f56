/*
 * Keeps the EffectData given to DoEnable and counts _countdown seconds down in UpdateObject. When
 * the timer reaches zero it plays each of _realEffects through the global EffectFactory with that
 * data and disables itself.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Quick/Delayed effect")]
public class DelayedEffect : BaseQuickEffect, IUpdatable {

	[SerializeField]
	private BaseQuickEffect[] _realEffects;

	[SerializeField]
	private float _countdown = 1f;
	
	private EffectData currData;
	private float timer;

	void IUpdatable.UpdateObject() {
		timer -= Time.deltaTime;
		if (timer <= 0) {
			for (int i = 0; i < _realEffects.Length; i++) {
				EffectFactory.Instance.PlayQuickEffect(_realEffects[i], currData);
			}
			Disable();
		}
	}

	protected override void DoEnable(EffectData data) {
		timer = _countdown;
		currData = data;
	}

	protected override void DoDisable() {
	}
}
