/*
 * Executes a game action, passing the entity and its world position. It returns null so the state
 * data is unchanged.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/State actions/Send game action action")]
public class SendGameActionAction : AIAction {
	[SerializeField]
	private GameAction _action;

	public override ActionResult Execute (ActionData data) {
		Entity e = data.forEntity;
		GameAction.ActionData ad = new GameAction.ActionData(e.WorldPosition, 1, e, null);
		_action.Execute(ad);
		return null;
	}
}
