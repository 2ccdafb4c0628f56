/*
 * On activation or a non-fast fire, hands the entity found by _entityName to a new controller. The
 * entity's current controller releases it first, then the controller the factory returns for
 * _newCont takes control. A missing entity does nothing, and a null _newCont leaves the entity
 * released with no controller.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Change entity controller observer")]
public class ChangeEntityControllerEventObserver : RoomEventObserver
{
// Exposed Member Fields

	[SerializeField] string _entityName;
	[SerializeField] ControllerBase _newCont;

// Private Methods

	private void DoChange()
	{
		Entity ent = EntityTag.GetEntityByName(_entityName);

		if (ent != null)
		{
			ControllerBase oldCont = ControllerFactory.Instance.GetControllerForEnt(ent);
			if (oldCont != null)
				oldCont.ReleaseEntity(ent);

			if (_newCont != null)
			{
				oldCont = ControllerFactory.Instance.GetController<ControllerBase>(_newCont);
				if (oldCont != null)
					oldCont.ControlEntity(ent);
			}
		}
	}

// RoomEventObserver Methods

	protected override void OnActivate(bool activate) { if (activate) DoChange(); }
	protected override void OnFire(bool fast) { if (!fast) DoChange(); }
}
