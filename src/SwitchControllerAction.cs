/*
 * Moves the entity to another controller, using an instance from ControllerFactory when
 * _newController is a prefab; the stop result makes StartState return null.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/State actions/Switch controller action")]
public class SwitchControllerAction : AIAction {
	[SerializeField]
	private ControllerBase _newController;
	[SerializeField]
	private bool _isPrefab = true;

	public override ActionResult Execute (ActionData data) {
		ControllerBase ctrl = _isPrefab ? ControllerFactory.Instance.GetController<ControllerBase>(_newController) : _newController;
		data.controller.ReleaseEntity(data.forEntity);
		ctrl.ControlEntity(data.forEntity);
		return new ActionResult(null, true);
	}
}
