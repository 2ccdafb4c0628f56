/*
 * Releases the entity from its controller and deactivates it; the stop result makes StartState
 * return null.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/State actions/Remove entity action")]
public class RemoveEntityAction : AIAction {
	public override ActionResult Execute (ActionData data) {
		data.controller.ReleaseEntity(data.forEntity);
		data.forEntity.Deactivate();
		return new ActionResult(null, true);
	}
}
