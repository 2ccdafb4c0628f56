using UnityEngine;

/// <summary>
/// A map icon shared by several markers: its icon, forced icon, animator and alternate icons.
/// </summary>
[PersistentScriptableObject]
public class MapIconData : ScriptableObject
{
	[SerializeField]
	private Texture2D _icon;
	[SerializeField]
	private Texture2D _forcedIcon;
	[SerializeField]
	private string _animator;
	[SerializeField]
	private MapMarkerPoint.AltIcon[] _altIcons;

	public Texture2D Icon { get { return _icon; } }

	public Texture2D ForcedIcon { get { return _forcedIcon; } }

	public string Animator { get { return _animator; } }

	/// <summary>
	/// The alternate icon with the name, or null.
	/// </summary>
	public MapMarkerPoint.AltIcon GetAltIcon(string name)
	{
		if (_altIcons != null)
		{
			for (int i = 0; i < _altIcons.Length; i++)
			{
				if (_altIcons[i].name == name)
					return _altIcons[i];
			}
		}
		return null;
	}
}
