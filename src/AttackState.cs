/*
 * Runs one named entity attack when the state starts and keeps the state updating until a cooldown
 * timer runs out; the attack is cancelled when the state stops.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/States/Attack")]
public class AttackState : AIState {
	private class State : StateInstance {
		public State( AttackState state, Entity entity, float cooldown, Entity target ) : base(entity, state) {
			timer = cooldown;
			attackAction = entity.GetAction(state._attackName);

			EntityAction.ActionData data = new EntityAction.ActionData();
			// The attack faces the entity's forward direction unless a target is used and
			// _useTargetDir is set; then it faces the target, flattened to the horizontal plane.
			data.target = target != null ? target.RealTransform : null;
			data.dir = entity.ForwardVector;
			if( target != null && state._useTargetDir ) {
				Vector3 dir = target.WorldPosition - entity.WorldPosition;
				dir.y = 0;
				data.dir = dir.normalized;
			}
			
			if( state._randomAngle > 0 ) {
				// _randomAngle is the full spread: 30 gives a random turn between -15 and 15
				// degrees about the vertical axis.
				float rand = state._randomAngle * 0.5f;
				data.dir = Quaternion.AngleAxis(Random.Range(-rand, rand), Vector3.up) * data.dir;
			}

			if( !entity.Attack(state._attackName, data) ) {
				// A failed attack zeroes the timer, so the first DoUpdate returns false.
				timer = 0;
			}
		}
		
		public override void Stop (AIState next, bool cancel) {
			entity.CancelAction(attackAction);
		}
		
		protected override bool DoUpdate () {
			timer -= Time.deltaTime;
			return timer > 0;
		}

		private float timer;
		private EntityAction attackAction;
	}
	
	[SerializeField]
	private string _attackName;
	[SerializeField]
	private float _randomAngle;
	[SerializeField]
	private bool _useTarget = true;
	[SerializeField]
	private bool _useTargetDir = true;

	[SerializeField]
	private float _cooldown = 1.0f;
	
	protected override StateInstance DoStartState (Entity entity, AIState prev, StateData data) {
		Entity target = _useTarget ? data.Target : null;
		return new State(this, entity, _cooldown, target);
	}
}
