/*
 * Picks a state uniformly at random from a list of components. At wake-up the list can be extended
 * with every AI component found on child objects that is not already in it.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Ittle 2/NPC/Selectors/Random")]
public class RandomSelector : AIStateSelector 
{
	[SerializeField]
	AIComponent[] _states;

	[SerializeField]
	bool _addChildren;

	// Real states is the concatenation of _states with any children states.
	// (if _addChildren == false, then realStates == _states)
	AIComponent[] realStates;

	public AIComponent[] GetChildren()
	{
		List<AIComponent> childs = new List<AIComponent>(GetComponentsInChildren<AIComponent>());

		if ( _states != null )
		{
			for ( int i = 0; i < _states.Length; i++ )
			{
				childs.Remove(_states[i]);
			}
		}

		// GetComponentsInChildren also returns components on this object, including this selector,
		// so the selector is removed to keep it from picking itself.
		childs.Remove(this);
		return childs.ToArray();
	}

	void Awake()
	{
		if ( _addChildren )
		{
			AIComponent[] childs = GetChildren();

			List<AIComponent> real = new List<AIComponent>(childs.Length + _states.Length);
			for ( int i = 0; i < _states.Length; i++ )
			{
				if ( _states[i] != null )
				{
					real.Add(_states[i]);
				}
			}

			for ( int i = 0; i < childs.Length; i++ )
			{
				real.Add(childs[i]);
			}

			realStates = real.ToArray();
		}
		else
		{
			realStates = _states;
		}
	}

	public override AIState SelectState(Entity forEnt)
	{
		// The integer Random.Range excludes its maximum, so idx is below the length. With an empty
		// list it is 0 and null is returned.
		int idx = Random.Range(0, realStates.Length);

		if ( idx < realStates.Length )
		{
			return SelectStateComponent(realStates[idx], forEnt);
		}
		return null;
	}
}
