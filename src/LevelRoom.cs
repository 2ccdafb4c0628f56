using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A room of a level; LevelRoot holds its rooms as children. The room covers the box _bounds,
/// given relative to its own position.
/// </summary>
public class LevelRoom : MonoBehaviour
{
	private static List<LevelRoom> allRooms = new List<LevelRoom>();

	[SerializeField]
	private Bounds _bounds;

	public Bounds Bounds
	{
		get { return new Bounds(transform.TransformPoint(_bounds.center), _bounds.size); }
	}

	public string RoomName
	{
		get { return name; }
	}

	void OnEnable()
	{
		allRooms.Add(this);
	}

	void OnDisable()
	{
		allRooms.Remove(this);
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
