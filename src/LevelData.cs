using UnityEngine;

/// <summary>
/// The scene object that describes the loaded level: its name, its save link and whether the fast
/// scene load may be used for it. The level name defaults to the loaded scene's name.
/// </summary>
public class LevelData : MonoBehaviour
{
	[SerializeField]
	private string _levelName;
	[SerializeField]
	private DataSaveLink _saveLink;
	[SerializeField]
	private bool _allowFastLoad;

	public string LevelName { get { return string.IsNullOrEmpty(_levelName) ? Application.loadedLevelName : _levelName; } }
	public DataSaveLink SaveLink { get { return _saveLink; } }
	public bool AllowFastLoad { get { return _allowFastLoad; } }

	public static LevelData GetCurrentData()
	{
		return FindObjectOfType<LevelData>();
	}
}
