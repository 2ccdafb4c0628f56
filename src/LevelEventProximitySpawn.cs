/*
 * During a level event, spawns the room object at position tags that the named entity comes within
 * _radius of. After that it stops checking until the event starts again.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Ittle 2/Level/Level event comps/Level event proximity spawn")]
public class LevelEventProximitySpawn : LevelEventComp
{
	[SerializeField] private float _radius = 2f;
	[SerializeField] private RoomObject _object;
	[SerializeField] private string _posTagName;
	[SerializeField] private string _nearEntName;

	private List<PosTag> currentTags;
	private Entity ent;
	private bool spawned;

	private void DoSpawn(PosTag pos)
	{
		spawned = true;
		RoomObject roomObject = RoomObjectFactory.Instance.GetObject(_object, pos.Pos);
		roomObject.transform.localRotation = Quaternion.LookRotation(pos.Dir, _object.transform.up);
	}

	protected override void DoStartEvent(float startTime)
	{
		spawned = false;
	}

	protected override void DoUpdateEvent(float t)
	{
		if (spawned)
			return;

		if (ent == null)
		{
			// The lookup is retried on each update until the entity is found, and then it is
			// cached.
			ent = EntityTag.GetEntityByName(_nearEntName);
		}

		if (ent != null)
		{
			currentTags = PosTag.UpdateTagList(_posTagName, currentTags);

			Vector3 entPos = ent.WorldPosition;
			// Every tag in range during this update spawns, because the flag is checked only at
			// the top; distances are compared squared, e.g. radius 2 is compared against 4.
			for (int i = currentTags.Count - 1; i >= 0; i--)
			{
				PosTag tag = currentTags[i];
				if ((tag.Pos - entPos).sqrMagnitude < _radius * _radius)
					DoSpawn(tag);
			}
		}
	}
}
