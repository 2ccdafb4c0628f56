/*
 * Builds state data that clears the target, the next state and the listed keys, as configured, for
 * Combine to apply over earlier data.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/State actions/Clear data action")]
public class ClearDataAction : AIAction {
	[SerializeField]
	private bool _clearTarget;
	[SerializeField]
	private bool _clearNextState;
	[SerializeField]
	private string[] _varsToClear;
	
	public override ActionResult Execute (ActionData data) {
		AIState.StateData rd = null;
		if( _clearTarget ) {
			rd = new AIState.StateData();
			rd.ClearTarget();
		}
		
		if( _clearNextState ) {
			if( rd == null ) {
				rd = new AIState.StateData();
			}
			rd.ClearNextState();
		}

		if( _varsToClear != null && _varsToClear.Length > 0 ) {
			if( rd == null ) {
				rd = new AIState.StateData();
			}
			
			for( int i = 0; i < _varsToClear.Length; i++ ) {
				rd.RemoveData(_varsToClear[i]);
			}
		}
		
		// With nothing configured rd stays null, so the result changes nothing.
		return new ActionResult(rd, false);
	}
}
