using UnityEngine;

/// <summary>
/// Map facts about one scene, loaded as the Resources asset "Maps/&lt;scene&gt;". WorldMap names the
/// world the scene belongs to.
/// </summary>
[PersistentScriptableObject]
public class MapData : ScriptableObject
{
	[SerializeField]
	private string _worldMap;

	public string WorldMap { get { return _worldMap; } }
}
