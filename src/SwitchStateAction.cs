/*
 * Selects a state from _result for the entity and returns it as the next state; if none is
 * selected, null leaves the data unchanged.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/State actions/Switch state action")]
public class SwitchStateAction : AIAction {
	[SerializeField]
	private AIComponent _result;
	
	public override ActionResult Execute (ActionData data) {
		AIState fall = AIStateSelector.SelectStateComponent(_result, data.forEntity);
		if( fall != null ) {
			AIState.StateData rd = new AIState.StateData(fall);
			return new ActionResult(rd, false);
		}
		return null;
	}
}
