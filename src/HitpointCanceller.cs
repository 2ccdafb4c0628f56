/*
 * Cancels a state by comparing the entity's current hit points with a threshold. By default it
 * cancels below the threshold, and above it when the flag is cleared.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/Cancellers/Hitpoint canceller")]
public class HitpointCanceller : AIStateCanceller
{

	[SerializeField]
	private float _threshold;

	[SerializeField]
	private bool _lessThan = true;


	protected override CancellerInstance DoEnable(Entity forEntity, AIState state, AIState.StateData stateData)
	{
		return new Canceller(this, forEntity);
	}

	class Canceller : CancellerInstance
	{
		Killable killable;
		float threshold;
		bool less;

		public Canceller(HitpointCanceller state, Entity entity)
			: base(state, entity)
		{
			killable = entity.GetEntityComponent<Killable>();
			threshold = state._threshold;
			less = state._lessThan;
		}

		public override bool Update()
		{
			// An entity with no Killable component cancels at once.
			if ( killable == null )
			{
				return true;
			}

			float amount = killable.CurrentHp;
			if ( less )
			{
				// The comparison is strict, so hit points exactly equal to the threshold never
				// cancel.
				return amount < threshold;
			}
			else
			{
				return amount > threshold;
			}
		}
	}
}
