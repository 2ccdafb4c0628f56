/*
 * Lets an item die to environmental hazards. Enabling registers a death target, and activating
 * starts a State that ObjectUpdater ticks each frame. When the countdown ends, the State probes
 * the item's position for EnvirodeathAreas. An area that accepts the push leads to HandleDeath,
 * which either runs a transformer through the still-registered State or deactivates the item at
 * once. Deactivating stops the State.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Item/Comps/Envirodeathable item")]
public class EnvirodeathableItem : ItemComponent, IEnvirodeathable {
	[SerializeField]
	float _countdown = 1f;
	[SerializeField]
	LayerMask _checkLayer = new LayerMask();

	[SerializeField]
	RoomEnviroDeathData _data;

	[SerializeField]
	Transform _targetTransform;

	Envirodeathable deathable;
	State state;

	/// <summary>
	/// Deaths are reported against the owning item, not this component.
	/// </summary>
	Component IEnvirodeathable.DeathTarget {
		get {
			return Owner;
		}
	}

	/// <summary>
	/// Returns false, leaving the death unhandled, when there is no room data or no entry for this
	/// death mode.
	/// </summary>
	bool IEnvirodeathable.HandleDeath (Envirodeathable.DeathData data) {
		if (_data == null) {
			return false;
		}

		var dat = _data.GetDataForMode (data.mode);
		if (dat == null) {
			return false;
		}

		Transform target = _targetTransform;
		TransformUpdater.Updater ctx = null;
		if (dat.transformer != null) {
			ctx = dat.transformer.MakeUpdater (target);
		}
		EffectFactory.Instance.PlayQuickEffect (dat.startEffect, target.position, target.forward);

		if (ctx != null) {
			state.SetTransformer (ctx);
		} else {
			ItemDone ();
		}

		return true;
	}

	protected override void DoEnable (Item forItem) {
		deathable = Envirodeathable.MakeDeathable (gameObject, this);
		if (_targetTransform == null) {
			// The item's own transform is the default target used by HandleDeath for effect
			// placement and the transformer.
			_targetTransform = forItem.transform;
		}
	}

	protected override void DoActivate () {
		// Each activation restarts the countdown with a fresh State registered with ObjectUpdater.
		state = new State (this, _countdown);
	}

	protected override void DoDeactivate () {
		if (state != null) {
			state.Stop ();
			state = null;
		}
	}

	void ItemDone () {
		Owner.Deactivate ();
	}

	protected override void DoApply (Entity toEntity, bool fast) {
	}

	private class State : IBaseUpdateable, IUpdatable {
		ObjectUpdater updater;
		TransformUpdater.Updater transformCtx;
		EnvirodeathableItem owner;

		float timer = 0f;

		bool isDone;

		public State (EnvirodeathableItem owner, float time) {
			this.owner = owner;
			this.timer = time;

			this.updater = ObjectUpdater.Instance;
			this.updater.AddUpdatable (this);
		}

		void IUpdatable.UpdateObject () {
			// The transformer is checked before isDone so it keeps running after the countdown has
			// finished. Once Update returns true, the item is deactivated and the State
			// unregisters.
			if (transformCtx != null && transformCtx.Update ()) {
				owner.ItemDone ();
				Stop ();
				return;
			}

			if (isDone) {
				return;
			}

			timer -= Time.deltaTime;
			if (timer <= 0f) {
				isDone = true;
				if (owner != null && owner.gameObject.activeInHierarchy) {
					Vector3 p = owner.Owner.transform.position;
					// The probe uses a tiny sphere on the check layer, scanned from the end of the
					// list. The first area that accepts the push returns early, so the State stays
					// registered for any transformer HandleDeath installs.
					var cols = PhysicsUtility.OverlapSphere (p, 0.01f, (int)owner._checkLayer, true);
					for (int i = cols.Count - 1; i >= 0; --i) {
						var area = cols [i].GetComponent<EnvirodeathArea> ();
						if (area != null) {
							if (area.TryPush (p, owner.deathable)) {
								return;
							}
						}
					}
				}
				// No area took the item, so updates end here.
				Stop ();
			}
		}

		UpdatableLayer IBaseUpdateable.Layer {
			get {
				return null;
			}
		}

		public void SetTransformer(TransformUpdater.Updater ctx) {
			transformCtx = ctx;
		}

		public void Stop () {
			if (updater != null) {
				updater.RemoveUpdatable (this);
				updater = null;
			}
		}
	}
}
