using UnityEngine;

/// <summary>
/// The map of a scene, loaded as Resources "Maps/&lt;scene&gt;": WorldMap names the world the
/// scene belongs to.
/// </summary>
[PersistentScriptableObject]
public class MapData : ScriptableObject
{
	[SerializeField]
	private string _worldMap;

	public string WorldMap { get { return _worldMap; } }
}
