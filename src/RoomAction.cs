using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What a puzzle does: it fires once every trigger registered with it has fired, tells its
/// observers through OnFire and disables its triggers. A fired action stays fired, and replays its
/// fire fast each time its room activates again.
/// </summary>
public abstract class RoomAction : RoomObjectComponent
{
	public delegate void OnFireFunc(RoomAction action, bool fast);
	public delegate void OnTriggerFunc(RoomAction action, RoomTrigger trigger);

	public event OnFireFunc OnFire;
	public event OnTriggerFunc OnGotTrigger;

	private List<RoomTrigger> triggers = new List<RoomTrigger>();
	private List<RoomTrigger> firedTriggers = new List<RoomTrigger>();
	private bool hasFired;
	private Entity triggerer;

	public bool HasFired { get { return hasFired; } }

	public Entity Triggerer { get { return triggerer; } }

	/// <summary>
	/// Does what the action does; returns whether it took place.
	/// </summary>
	protected abstract bool DoFire(bool fast);

	public void Fire(bool fast)
	{
		if (!DoFire(fast))
		{
			return;
		}
		hasFired = true;
		if (OnFire != null)
		{
			OnFire(this, fast);
		}
	}

	public void RegisterTrigger(RoomTrigger trigger)
	{
		if (!triggers.Contains(trigger))
		{
			triggers.Add(trigger);
		}
	}

	public void DeregisterTrigger(RoomTrigger trigger)
	{
		triggers.Remove(trigger);
		firedTriggers.Remove(trigger);
	}

	public void SignalFire(RoomTrigger trigger)
	{
		if (!firedTriggers.Contains(trigger))
		{
			firedTriggers.Add(trigger);
		}
		if (trigger.Triggerer != null)
		{
			triggerer = trigger.Triggerer;
		}
		if (OnGotTrigger != null)
		{
			OnGotTrigger(this, trigger);
		}
		if (!hasFired && firedTriggers.Count >= triggers.Count)
		{
			Fire(false);
			if (hasFired)
			{
				SendDisables(false);
			}
		}
	}

	public void SignalUnfire(RoomTrigger trigger)
	{
		firedTriggers.Remove(trigger);
		if (OnGotTrigger != null)
		{
			OnGotTrigger(this, trigger);
		}
	}

	/// <summary>
	/// Disables each registered trigger once, for this action.
	/// </summary>
	public void SendDisables(bool fast)
	{
		RoomTrigger[] current = triggers.ToArray();
		for (int i = 0; i < current.Length; i++)
		{
			if (current[i] != null)
			{
				current[i].DisableTrigger(fast);
			}
		}
	}

	/// <summary>
	/// The triggers still to fire, as they list themselves for hints.
	/// </summary>
	public List<RoomTrigger> GetUnfiredTriggers()
	{
		List<RoomTrigger> ret = new List<RoomTrigger>();
		for (int i = 0; i < triggers.Count; i++)
		{
			if (triggers[i] != null)
			{
				triggers[i].PopulateHintList(ret);
			}
		}
		return ret;
	}

	/// <summary>
	/// Where a hint points: the transforms of the triggers not yet fired; null once the action
	/// has fired or when there is nothing to point at.
	/// </summary>
	public List<Transform> GetHintTargets()
	{
		if (hasFired)
		{
			return null;
		}
		List<Transform> ret = new List<Transform>();
		for (int i = 0; i < triggers.Count; i++)
		{
			if (triggers[i] != null && !triggers[i].IsFired)
			{
				triggers[i].PopulateHintList(ret);
			}
		}
		return ret.Count > 0 ? ret : null;
	}

	protected override void DoActivate(LevelRoom room)
	{
		if (hasFired)
		{
			Fire(true);
		}
	}
}
