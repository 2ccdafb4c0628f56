using UnityEngine;

/// <summary>
/// What a HUD button does, set up per button in EntityHUDData.
/// </summary>
public abstract class EntityHUDAction : ScriptableObject
{
}
