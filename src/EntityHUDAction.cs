using UnityEngine;

/// <summary>
/// What a HUD button does, set up per button in EntityHUDData. A toggling button turns it on and
/// off in turn; any other button turns it on at each press.
/// </summary>
public abstract class EntityHUDAction : ScriptableObject
{
	public abstract void Do(Entity ent, bool on);
}
