/*
 * Runs a list of actions, the serialized ones followed by those on direct child objects, and
 * merges their results into one.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[AddComponentMenu("Ittle 2/NPC/State actions/Group action")]
public class GroupAction : AIAction {
	[SerializeField]
	private List<AIAction> _actions;
	[SerializeField]
	private bool _addChildren = true;
	
	private AIAction[] actions;
	
	public AIAction[] GetChildren() {
		List<AIAction> acs = new List<AIAction>();
		for( int i = 0; i < transform.childCount; i++ ) {
			AIAction[] ac = transform.GetChild(i).GetComponents<AIAction>();
			if( ac != null && ac.Length > 0 ) {
				acs.AddRange(ac);
			}
		}
		return acs.ToArray();
	}
	
	void Awake() {
		if( _addChildren ) {
			_actions.AddRange(GetChildren ());
		}
		// The array is a snapshot taken in Awake; later list changes are not seen.
		actions = _actions.ToArray();
	}
	
	public override ActionResult Execute (ActionData data) {
		ActionResult ret = null;
		bool stop = false;
		// Every action runs even after one sets stop. stop is the OR of all results, later state
		// data overrides earlier through Combine, and an exception is logged and skipped. Returns
		// null if no action gave a result.
		for( int i = 0; i < actions.Length; i++ ) {
			try {
				ActionResult rs = actions[i].Execute(data);
				if( rs != null ) {
					stop |= rs.stop;
					if( ret == null ) {
						ret = new ActionResult();
					}
					ret.stateData = AIState.StateData.Combine(ret.stateData, rs.stateData);
					ret.stop = stop;
				}
			} catch( Exception e ) {
				Debug.LogError("Error in Group action " + name + ": " + e.Message + "\n" + e.StackTrace);
			}
		}
		return ret;
	}
}
