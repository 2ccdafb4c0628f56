using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Puts its entities into the room when the room activates, at its own position and facing, and
/// takes the ones still there out when the room deactivates. Listeners hear of each entity it
/// spawns.
/// </summary>
[AddComponentMenu("Ittle 2/Room/Entity spawner")]
public class EntitySpawner : RoomObjectComponent
{
	public delegate void OnSpawnedEntityFunc(Entity ent);

	[SerializeField]
	private Entity _entity;

	[SerializeField]
	private int _count = 1;

	private List<Entity> spawned = new List<Entity>();

	public event OnSpawnedEntityFunc OnSpawnedEntity;

	public bool ValidSpawner
	{
		get { return _entity != null && _count > 0; }
	}

	public int TargetSpawnCount
	{
		get { return _count; }
	}

	protected override void DoActivate(LevelRoom room)
	{
		if(!ValidSpawner)
			return;
		for(int i = 0; i < _count; i++)
		{
			Entity ent = EntityFactory.Instance.GetEntity(_entity, null, transform.position);
			ent.TurnTo(transform.forward, 0);
			spawned.Add(ent);
			if(OnSpawnedEntity != null)
				OnSpawnedEntity(ent);
		}
	}

	protected override void DoDeactivate(LevelRoom room)
	{
		for(int i = 0; i < spawned.Count; i++)
		{
			if(spawned[i] != null)
				spawned[i].Deactivate();
		}
		spawned.Clear();
	}
}
