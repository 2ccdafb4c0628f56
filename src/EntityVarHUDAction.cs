using UnityEngine;

/// <summary>
/// A HUD button's action that sets a state variable of the entity: 1 when on, 0 when off.
/// </summary>
public class EntityVarHUDAction : EntityHUDAction
{
	[SerializeField]
	private string _varName;

	public override void Do(Entity ent, bool on)
	{
		ent.SetStateVariable(_varName, on ? 1 : 0);
	}
}
