/*
 * Keeps a static registry of these components, which GetAll copies out, and holds the icon and
 * animator each one currently shows. The icon, animator, forced icon and alternate icons come from
 * the shared MapIconData asset when one is assigned, and from the object's own fields otherwise.
 * SetAltIcon and ResetAltIcon swap the current pair, and the enable flag can be changed and later
 * reset to its value at Awake. Objects join the registry in Awake and leave it in OnDestroy; with
 * _hideOnDisable set they also leave it while disabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActiveMapObject : MonoBehaviour
{
	[SerializeField]
	private Texture2D _icon = null;
	[SerializeField]
	private Texture2D _forcedIcon = null;

	[SerializeField]
	private string _animator = null;
	[SerializeField]
	private bool _rotate = true;
	[SerializeField]
	private bool _hideOnDisable = false;

	[SerializeField]
	private bool _ignoreRoom = false;

	[SerializeField]
	private MapMarkerPoint.AltIcon[] _altIcons;

	private bool startEnabled;

	[SerializeField]
	private bool _isEnabled = true;

	[SerializeField]
	private ExprHolderBinding _expr;

	[SerializeField]
	private MapIconData _sharedData;

	private Texture2D currentIcon;
	private string currentAnimator;
	private LevelRoom currentRoom;

	/// <summary>
	/// Holds every registered instance; GetAll returns a copy, so callers cannot change the
	/// registry through it.
	/// </summary>
	static List<ActiveMapObject> allObjects = new List<ActiveMapObject>();
	public static ActiveMapObject[] GetAll()
	{
		return allObjects.ToArray ();
	}

	private Texture2D BaseIcon
	{
		get
		{
			return _sharedData != null ? _sharedData.Icon : _icon;
		}
	}

	private string BaseAnimator
	{
		get
		{
			return _sharedData != null ? _sharedData.Animator : _animator;
		}
	}

	private void Awake()
	{
		allObjects.Add (this);
		// Remembered so that ResetEnabled can restore the flag as it was when the object woke.
		startEnabled = _isEnabled;
		currentIcon = BaseIcon;
		currentAnimator = BaseAnimator;
		if (!_ignoreRoom)
			currentRoom = TransformUtility.FindInParents<LevelRoom> (transform);
	}

	private void OnDestroy()
	{
		allObjects.Remove (this);
	}

	private void OnEnable()
	{
		// Awake has already added the object before its first OnEnable, so the Contains check
		// keeps it from being listed twice.
		if(_hideOnDisable)
		{
			if(!allObjects.Contains(this))
				allObjects.Add (this);
		}
	}

	private void OnDisable()
	{
		if (_hideOnDisable) {
			allObjects.Remove(this);
		}
	}

	public bool ForceShow
	{
		get
		{
			return _expr != null && _expr.BoolEvaluate();
		}
	}

	/// <summary>
	/// With shared data assigned, only the shared alternate icons are searched; otherwise the first
	/// local entry with an equal name wins, and null means no match.
	/// </summary>
	private MapMarkerPoint.AltIcon GetAltIcon(string name)
	{
		if (_sharedData != null) {
			return _sharedData.GetAltIcon (name);
		}
		if (_altIcons != null) {
			for(int i = 0; i < _altIcons.Length; i++)
			{
				if(_altIcons[i].name == name)
				{
					return _altIcons[i];
				}
			}
		}
		return null;
	}

	public void SetAltIcon(string name)
	{
		MapMarkerPoint.AltIcon ai = GetAltIcon (name);
		if (ai != null) {
			currentIcon = ai.icon;
			currentAnimator = ai.animator;
		} else {
			currentIcon = BaseIcon;
			currentAnimator = BaseAnimator;
		}
	}

	public void ResetAltIcon()
	{
		currentIcon = BaseIcon;
		currentAnimator = BaseAnimator;
	}

	public void ResetEnabled()
	{
		_isEnabled = startEnabled;
	}

	public Texture2D Icon
	{
		get
		{
			return currentIcon;
		}
	}

	public Texture2D ForcedIcon
	{
		get
		{
			// A missing forced icon falls back to the current icon, which may be an alternate one.
			Texture2D forced = _sharedData != null ? _sharedData.ForcedIcon : _forcedIcon;
			return forced != null ? forced : this.Icon;
		}
	}

	public string AnimatorName
	{
		get
		{
			return currentAnimator;
		}
	}

	public bool Rotate
	{
		get
		{
			return _rotate;
		}
	}

	public LevelRoom CurrentRoom
	{
		get
		{
			return currentRoom;
		}
	}

	public bool IconEnabled
	{
		get
		{
			return _isEnabled;
		}
		set
		{
			_isEnabled = value;
		}
	}
}
