/*
 * A state that chases the target passed in its start data. Each update it steers a pooled nav
 * agent toward the target's world position. It can push a mover while active, and on stop it pops
 * that mover and deactivates the agent.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/States/Chase state")]
public class ChaseState : AIState
{
	[SerializeField]
	private DummyNavAgent _navPrefab;

	[SerializeField]
	private string _mover;

	class State : StateInstance
	{
		Entity target;

		DummyNavAgent navAgent;
		Moveable mover;

		public State(Entity entity, ChaseState state, Entity target)
			: base(entity, state)
		{
			this.target = target;

			navAgent = NavAgentPool.Instance.GetAgent(state._navPrefab, entity);
			if ( !string.IsNullOrEmpty(state._mover) )
			{
				mover = entity.PushMover(state._mover);
			}
		}

		public override void Stop(AIState next, bool cancel)
		{
			entity.StopMoving();
			entity.PopMover(mover);

			if ( navAgent != null )
			{
				navAgent.Deactivate();
			}
		}

		protected override bool DoUpdate()
		{
			// Returns false so the state finishes once the target is gone, no agent was obtained,
			// or the agent has been deactivated.
			if ( target == null || navAgent == null || !navAgent.gameObject.activeInHierarchy )
			{
				return false;
			}

			navAgent.SetNavDestination(target.WorldPosition);
			return true;
		}
	}

	protected override StateInstance DoStartState(Entity entity, AIState prev, StateData data)
	{
		return new State(entity, this, data.Target);
	}
}
