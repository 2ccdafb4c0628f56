/*
 * Groups several effects into one: on enable it asks the factory for an instance of each listed
 * prefab, passing the same effect data, then forwards Stop, Disable, power and direction to each
 * instance that is still valid. The group disables itself once none of its instances is valid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Base/Compound base effect")]
public class DynamicCompoundEffect : BaseEffect {
	[Serializable]
	public class Data : EffectData {
		public List<BaseEffect> effects = new List<BaseEffect>();

		public void AddEffect(BaseEffect effect) {
			effects.Add(effect);
		}
	}

	[SerializeField]
	private Data _data;
	private readonly List<PoolReference<BaseEffect>> effects = new List<PoolReference<BaseEffect>>();

	protected override void DoEnable(EffectData data) {
		// Callers may pass a Data with their own effect list, and any other data type falls back
		// to the serialized list; the original data is still passed to each child.
		var dynData = data as Data ?? _data;
		effects.Clear();
		for (var i = 0; i < dynData.effects.Count; i++) {
			var effect = dynData.effects[i];
			effects.Add(owningFactory.CreateEffect<BaseEffect>(effect, data));
		}
	}

	protected override void DoStop() {
		for (var i = effects.Count - 1; i >= 0; i--) {
			var poolRef = effects[i];
			if (poolRef.IsValid) {
				poolRef.Object.Stop();
			}
		}
	}

	protected override void DoDisable() {
		for (var i = effects.Count - 1; i >= 0; i--) {
			var poolRef = effects[i];
			if (poolRef.IsValid) {
				poolRef.Object.Disable();
			}
		}
	}

	protected override void DoSetPower(float value) {
		for (var i = effects.Count - 1; i >= 0; i--) {
			var poolRef = effects[i];
			if (poolRef.IsValid) {
				poolRef.Object.SetPower(value);
			}
		}
	}

	protected override void DoUpdate() {
		for (var i = effects.Count - 1; i >= 0; i--) {
			if (effects[i].IsValid) {
				return;
			}
		}
		Disable();
	}

	public override void SetDirection(Vector3 dir) {
		for (var i = effects.Count - 1; i >= 0; i--) {
			var poolRef = effects[i];
			if (poolRef.IsValid) {
				poolRef.Object.SetDirection(dir);
			}
		}
	}
}
