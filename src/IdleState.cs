/*
 * An idle state that plays a chosen or default animation. It ends after a random duration drawn
 * from its range, or never ends when both range bounds are negative.
 */
using System;
using UnityEngine;

public class IdleState : AIState
{
	[SerializeField]
	private Range _time;

	[SerializeField]
	private string _anim;

	[SerializeField]
	private bool _useIdle = true;

	public class State : StateInstance
	{
		float timer;
		bool continuous;

		public State(Entity entity, IdleState state)
			: base(entity, state)
		{
			// Both bounds negative, for example min -1 and max -1, marks the idle as endless and
			// skips the timer.
			continuous = (state._time.min < 0 && state._time.max < 0);
			timer = state._time.randomValue;

			if ( !string.IsNullOrEmpty(state._anim) )
			{
				entity.PlayAnimation(state._anim, 0);
			}
			else if ( state._useIdle )
			{
				entity.PlayAnimation(entity.DefaultAnimName, 0);
			}
		}

		protected override bool DoUpdate()
		{
			if ( continuous )
			{
				return true;
			}
			timer -= Time.deltaTime;

			return (timer > 0);
		}
	}

	protected override StateInstance DoStartState(Entity entity, AIState prev, StateData data)
	{
		return new State(entity, this);
	}
}
