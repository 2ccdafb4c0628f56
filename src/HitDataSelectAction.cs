/*
 * Reads the HitData stored under the hitData key. If the attacker is a usable entity, it becomes
 * the target and the entity can turn toward it; a fallback component can also pick the next state.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/State actions/HitData select action")]
public class HitDataSelectAction : AIAction {
	[SerializeField]
	private bool _ignoreIfNoTarget;
	[SerializeField]
	private bool _turnToTarget;
	[SerializeField]
	private AIComponent _fallback;
	[SerializeField]
	private AIComponent _fallbackNoTarget;
	[SerializeField]
	private bool _getTarget = true;
	[SerializeField]
	private LayerMask _ignoreLayers;

	public override ActionResult Execute (ActionData data) {
		object o = data.stateData.GetData("hitData");
		if( o != null ) {
			ActionResult ret = null;
			HitData hd = (HitData)o;
			Entity targ = hd.Attacker as Entity;
			// Attackers on layers in _ignoreLayers are treated as if there were none.
			if( targ != null && (_ignoreLayers.value & (1 << targ.gameObject.layer)) != 0 ) {
				targ = null;
			}
			if( _getTarget && targ != null && targ != data.forEntity && !targ.InactiveOrDead ) {
				if( _turnToTarget ) {
					data.forEntity.TurnTo(targ.WorldPosition - data.forEntity.WorldPosition, 0);
				}
				ret = new ActionResult(new AIState.StateData(targ), false);
			} 
			// With no target and _ignoreIfNoTarget set, only _fallbackNoTarget can change the
			// data; otherwise null leaves it unchanged.
			if( ret == null ) {
				if( _ignoreIfNoTarget ) {
					if( _fallbackNoTarget != null ) {
						AIState fallState = AIStateSelector.SelectStateComponent(_fallbackNoTarget, data.forEntity);
						if( fallState != null ) {
							return new ActionResult(new AIState.StateData(fallState), false);
						}
					}
					return null;
				}
			}
			
			// With a target, the fallback state is merged alongside it; without one, the fallback
			// alone is returned.
			if( _fallback != null ) {
				AIState fall = AIStateSelector.SelectStateComponent(_fallback, data.forEntity);
				if( fall != null ) {
					if( ret == null ) {
						ret = new ActionResult(new AIState.StateData(fall), false);
					} else {
						ret.stateData = AIState.StateData.Combine(ret.stateData, new AIState.StateData(fall));
					}
				}
			}
			
			return ret;
		}
		Debug.LogWarning("HitDataSelectAction " + name + " invoked without HitData");
		return null;
	}
}
