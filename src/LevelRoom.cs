using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A room of a level; LevelRoot holds its rooms as children. The room covers the box _bounds,
/// given relative to its own position. A room inits once, at the start, activates when the player
/// enters it and deactivates in two phases when the player leaves: first its objects' components
/// deactivate (fired triggers reset), then, once the change is done, its objects hide.
/// </summary>
public class LevelRoom : MonoBehaviour
{
	public delegate void RoomEventFunc();

	private static List<LevelRoom> allRooms = new List<LevelRoom>();

	[SerializeField]
	private Bounds _bounds;

	private bool isInited;
	private bool isActive;

	public event RoomEventFunc OnInited;
	public event RoomEventFunc OnActivated;
	public event RoomEventFunc OnDeactivated;
	public event RoomEventFunc OnDeactivateDone;

	public Bounds Bounds
	{
		get { return new Bounds(transform.TransformPoint(_bounds.center), _bounds.size); }
	}

	public string RoomName
	{
		get { return name; }
	}

	public bool IsInited { get { return isInited; } }

	public bool IsActive { get { return isActive; } }

	void OnEnable()
	{
		allRooms.Add(this);
	}

	void OnDisable()
	{
		allRooms.Remove(this);
	}

	/// <summary>
	/// A room inits at the level's start, while its objects are all in place; objects joining
	/// later catch up on their own.
	/// </summary>
	void Start()
	{
		Init();
	}

	public void Init()
	{
		if (isInited)
			return;
		isInited = true;
		if (OnInited != null)
			OnInited();
	}

	public void Activate()
	{
		Init();
		if (isActive)
			return;
		isActive = true;
		if (OnActivated != null)
			OnActivated();
	}

	/// <summary>
	/// The first phase of leaving: the room's objects deactivate their components.
	/// </summary>
	public void Deactivate()
	{
		if (!isActive)
			return;
		isActive = false;
		if (OnDeactivated != null)
			OnDeactivated();
	}

	/// <summary>
	/// The second phase of leaving: the room's objects hide, unless the room came back meanwhile.
	/// </summary>
	public void DeactivateDone()
	{
		if (isActive)
			return;
		if (OnDeactivateDone != null)
			OnDeactivateDone();
	}

	/// <summary>
	/// The room whose box holds pos: the preferred room if it does, otherwise the first one found;
	/// null when none does.
	/// </summary>
	public static LevelRoom GetRoomForPosition(Vector3 pos, LevelRoom prefer)
	{
		if (prefer != null && prefer.Bounds.Contains(pos))
			return prefer;
		for (int i = 0; i < allRooms.Count; i++)
		{
			if (allRooms[i].Bounds.Contains(pos))
				return allRooms[i];
		}
		return null;
	}
}
