/*
 * Cancels a state when its entity takes a qualifying hit. The instance copies its settings and
 * subscribes to the entity's damage event when enabled. GotDamage filters each hit by damage type
 * or amount, and optionally by attacker layer, and the first hit that passes sets the flag that
 * Update reports. The attacker can be passed on as the next state's target.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/Cancellers/Damage canceller")]
public class DamageCanceller : AIStateCanceller {
	private class Canceller : CancellerInstance {
		/// <summary>
		/// Settings are copied at enable. The damage listener is removed when a hit cancels the state
		/// or the state drops this instance.
		/// </summary>
		public Canceller(DamageCanceller state, Entity entity, AIState.StateData data) : base(state, entity) {
			wasCancelled = false;
			damageTypes = state._damageTypes;
			invCheck = state._invCheck;
			minDamage = state._minDamage;
			useTarget = state._attackerAsTarget;
			targetLayer = (int)state._attackerLayer;
			matchLayer = state._mustMatchLayer;

			entity.LocalEvents.DamageListener += GotDamage;
		}
		
		/// <summary>
		/// With invCheck false, returns true if any damage entry has one of the listed types and at
		/// least minDamage; invCheck inverts the outcome.
		/// </summary>
		private bool DamageMatch( HitData.DamageInstance.Data[] dmg ) {
			for( int i = 0; i < damageTypes.Length; i++ ) {
				DamageType dt = damageTypes[i];
				for( int j = 0; j < dmg.Length; j++ ) {
					if( dmg[j].type == dt && dmg[j].damage >= minDamage ) {
						return !invCheck;
					}
				}
			}
			return invCheck;
		}
		
		private void GotDamage( Entity ent, HitData data ) {
			if( damageTypes != null && damageTypes.Length > 0 ) {
				if( !DamageMatch(data.GetDamageData()) ) {
					return;
				}
			} else if( !data.IsDamageMoreThan(minDamage) ^ invCheck ) {
				return;
			}

			Entity psent = data.Attacker as Entity;
			if( useTarget ) {
				damager = psent;
			}

			if( matchLayer ) {
				// Tests the attacker's layer bit against the mask, so layer 8 checks bit value
				// 256.
				if( psent == null || ((1 << psent.gameObject.layer) & targetLayer) == 0 ) {
					return;
				}
			}

			wasCancelled = true;
			// Unsubscribing after the first passing hit means later hits change nothing.
			ent.LocalEvents.DamageListener -= GotDamage;
		}

		public override AIState.StateData GetResultData ()
		{
			if( damager == null ) {
				return base.GetResultData ();
			} else {
				// The attacker becomes the target in the data handed to the next state.
				return new AIState.StateData(damager);
			}
		}

		public override bool Update() {
			return wasCancelled;
		}

		public override void Stop() {
			entity.LocalEvents.DamageListener -= GotDamage;
		}
		
		private DamageType[] damageTypes;
		private float minDamage;
		private int targetLayer;
		private bool invCheck;
		private bool useTarget;
		private bool matchLayer;
		private bool wasCancelled;
		private Entity damager;
	}
	
	[SerializeField]
	private DamageType[] _damageTypes;
	[SerializeField]
	private float _minDamage;
	[SerializeField]
	private bool _invCheck;
	[SerializeField]
	private bool _mustMatchLayer;
	[SerializeField]
	private bool _attackerAsTarget = true;
	[SerializeField]
	private LayerMask _attackerLayer;
	
	protected override CancellerInstance DoEnable (Entity forEntity, AIState state, AIState.StateData stateData) {
		return new Canceller(this, forEntity, stateData);
	}
}
