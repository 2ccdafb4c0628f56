/*
 * Resolves an AI component to a state: selectors pick through their own SelectState, and anything
 * else is cast to AIState, giving null if it is not one.
 */
using UnityEngine;

public abstract class AIStateSelector : AIComponent
{
	public abstract AIState SelectState(Entity forEnt);

	public static AIState SelectStateComponent(AIComponent comp, Entity forEnt)
	{
		AIStateSelector selector = comp as AIStateSelector;
		if ( selector != null )
		{
			return selector.SelectState(forEnt);
		}
		else
		{
			return comp as AIState;
		}
	}
}
