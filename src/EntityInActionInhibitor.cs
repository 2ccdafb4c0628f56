/*
 * Inhibits a trigger depending on whether the triggering entity is running an action with a given
 * name whose data values all pass configured comparisons.
 */
using UnityEngine;
using System;

[AddComponentMenu("Ittle 2/Room/Triggers/Inhibitors/Entity In Action Inhibitor")]
public class EntityInActionInhibitor : RoomTriggerInhibitor
{	
	bool MatchData(EntityAction action)
	{
		// Every match must succeed, and a data name the action does not report fails the whole
		// check; an empty array passes.
		for (int i = _dataMatch.Length - 1; i >= 0; i--) {
			DataMatch match = _dataMatch[i];
			float val;
			
			if (!action.GetActionData(match.dataName, out val) || !match.Matches(val)) {
				return false;
			}
		}
		
		return true;
	}
	
	bool IsInAction(Entity ent)
	{
		if (ent == null) {
			return false;
		}
		
		EntityAction action = ent.CurrentAction;
		
		// The action's name must equal the configured name exactly.
		if (action == null || action.ActionName != _actionName) {
			return false;
		}
		
		return MatchData(action);
	}

	protected override bool DoInhibitFire(RoomTrigger trigger)
	{
		// With _invert on by default, firing is inhibited unless the entity is in the matching
		// action; a null triggerer counts as not in it.
		return IsInAction(trigger.Triggerer) ^ _invert;
	}
	
	public enum MatchMode
	{
		Equal,
		NotEqual,
		Less,
		LessEqual,
		Greater,
		GreaterEqual
	}
	
	[Serializable]
	public class DataMatch
	{
		public DataMatch()
		{
		}
		
		/// <summary>
		/// Compares the action's value against the configured one, e.g. mode Greater with value 2
		/// accepts 3 and rejects 2; an unlisted mode accepts.
		/// </summary>
		public bool Matches(float v)
		{
			switch (mode) {
			case MatchMode.Equal:
				return v == value;
			case MatchMode.NotEqual:
				return v != value;
			case MatchMode.Less:
				return v < value;
			case MatchMode.LessEqual:
				return v <= value;
			case MatchMode.Greater:
				return v > value;
			case MatchMode.GreaterEqual:
				return v >= value;
			}
			
			return true;
		}
		
		public string dataName;
		public float value;
		
		public MatchMode mode = MatchMode.Greater;
	}
	
	[SerializeField]
	string _actionName;
	
	[SerializeField]
	DataMatch[] _dataMatch;
	
	[SerializeField]
	bool _invert = true;
}
