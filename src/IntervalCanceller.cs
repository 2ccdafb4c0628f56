/*
 * Wraps another canceller so its check only runs at random intervals between a minimum and maximum
 * time. It forwards the wrapped canceller's result, result data and state changes. If the wrapped
 * canceller is missing or gives no instance, no canceller is created.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/Cancellers/Interval Canceller")]
public class IntervalCanceller : AIStateCanceller
{
	[SerializeField]
	private AIStateCanceller _real;

	[SerializeField]
	private float _minTime = 1;

	[SerializeField]
	private float _maxTime = 1;

	protected override CancellerInstance DoEnable(Entity forEntity, AIState state, AIState.StateData stateData)
	{
		if ( _real == null )
		{
			Debug.LogError("IntervalCanceller " + name + " has no real canceller");
			return null;
		}

		CancellerInstance inst = _real.Enable(forEntity, state, stateData);
		if ( inst != null )
		{
			return new Canceller(inst, this, forEntity);
		}
		return null;
	}

	class Canceller : CancellerInstance
	{
		CancellerInstance realInstance;

		float min;
		float max;

		float timer;
		public Canceller(CancellerInstance inst, IntervalCanceller state, Entity entity)
			: base(state, entity)
		{
			realInstance = inst;
			min = state._minTime;
			max = state._maxTime;
			// The first check also waits a full random interval.
			timer = GetTime();
		}

		float GetTime()
		{
			return Random.Range(min, max);
		}

		public override AIComponent GetResult()
		{
			AIComponent a = realInstance.GetResult();
			if ( a != null )
			{
				return a;
			}
			// Falls back to the base result when the wrapped canceller gives none.
			return base.GetResult();
		}

		public override AIState.StateData GetResultData()
		{
			return realInstance.GetResultData();
		}

		public override void StateChanged(AIState state)
		{
			realInstance.StateChanged(state);
		}

		public override bool Update()
		{
			timer -= Time.deltaTime;
			if ( timer < 0 )
			{
				// A new interval is picked before each check. With 1 to 2 seconds, the wrapped
				// check runs about once every 1 to 2 seconds.
				timer = GetTime();
				return realInstance.Update();
			}
			return false;
		}
	}
}
