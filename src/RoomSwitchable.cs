using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The part of an entity that goes along from level to level. Components registered with it are
/// switched off while the entity is out of play (as between two levels); they switch themselves on
/// again when the entity is activated.
/// </summary>
public class RoomSwitchable : EntityComponent
{
	private List<Behaviour> transitionDisables = new List<Behaviour>();

	public void RegisterLevelTransitionDisable(Behaviour comp)
	{
		if (!transitionDisables.Contains(comp))
			transitionDisables.Add(comp);
	}

	protected override void DoDeactivate()
	{
		for (int i = transitionDisables.Count - 1; i >= 0; i--)
		{
			if (transitionDisables[i] != null)
				transitionDisables[i].enabled = false;
		}
	}
}
