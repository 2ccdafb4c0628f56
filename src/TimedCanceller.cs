/*
 * Cancels a state after a random time between the minimum and maximum, picked once when the
 * canceller is enabled.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/Cancellers/Timed canceller")]
public class TimedCanceller : AIStateCanceller
{
	[SerializeField]
	private float _minTime = 1;

	[SerializeField]
	private float _maxTime = 1;

	protected override CancellerInstance DoEnable(Entity forEntity, AIState state, AIState.StateData stateData)
	{
		return new Canceller(this, forEntity);
	}

	class Canceller : CancellerInstance
	{
		float timer;
		public Canceller(TimedCanceller state, Entity entity)
			: base(state, entity)
		{
			timer = Random.Range(state._minTime, state._maxTime);
		}

		public override bool Update()
		{
			timer -= Time.deltaTime;
			// Counts down by frame time, and the cancel happens on the first frame at or past
			// zero.
			return timer <= 0;
		}
	}
}
