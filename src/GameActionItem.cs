/*
 * Runs a configured game action at this object's position when applied. Two flags decide whether
 * the receiving entity is passed as the action's target, its owner, both or neither; by default it
 * is the owner only.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Item/Comps/Game action item")]
public class GameActionItem : ItemComponent {
	[SerializeField]
	bool _entAsTarget;
	[SerializeField]
	bool _entAsOwner = true;

	[SerializeField]
	GameAction _action;

	protected override void DoApply (Entity toEntity, bool fast) {
		Entity target = _entAsTarget ? toEntity : null;
		Entity owner = _entAsOwner ? toEntity : null;
		GameAction.ActionData data = new GameAction.ActionData (transform.position, 1f, target, owner);
		_action.Execute (data);
	}
}
