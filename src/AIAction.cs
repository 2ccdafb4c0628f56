/*
 * Defines the base for one-shot AI actions: a subclass turns an ActionData bundle (the entity, the
 * current state data and the controller) into an optional ActionResult that carries state-data
 * changes and a stop flag. ExecuteAction is a helper that runs an action and merges its result
 * into the given data.
 */
using UnityEngine;

/// <summary>
/// One-shot action ai component
/// 
/// AIActions are executed when passed to an AIState's onStart, but not inherited
/// by other states
/// 
/// </summary>
public abstract class AIAction : MonoBehaviour {
	public class ActionData {
		public ActionData(Entity forEntity, AIState.StateData stateData, AIController controller) {
			this.forEntity = forEntity;
			this.stateData = stateData;
			this.controller = controller;
		}
		
		public Entity forEntity;
		public AIState.StateData stateData;
		public AIController controller;
	}
	
	public class ActionResult {
		public ActionResult() { }
		public ActionResult( AIState.StateData stateData, bool stop = false ) {
			this.stateData = stateData;
			this.stop = stop;
		}

		public AIState.StateData stateData;
		public bool stop;
	}
	
	public abstract ActionResult Execute( ActionData data );
	
	/// <summary>
	/// A null action or a null result returns data unchanged. The result's stop flag is not read
	/// here. Combine keeps cleared flags and removed keys pending instead of applying them.
	/// </summary>
	public static AIState.StateData ExecuteAction( AIAction action, Entity entity, AIController controller, AIState.StateData data ) {
		if( action != null ) {
			AIAction.ActionData ad = new AIAction.ActionData(entity, data, controller);
			AIAction.ActionResult ar = action.Execute(ad);
			if( ar != null ) {
				data = AIState.StateData.Combine(data, ar.stateData);
			}
		}
		return data;
	}
}
