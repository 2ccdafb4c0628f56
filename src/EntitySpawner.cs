using UnityEngine;

/// <summary>
/// A room event observer that puts entities into the level. Room triggers that wait on entities
/// (EntityDeathTrigger) find the spawners of their room, count the entities those are set to put in
/// and are told of each one as it comes.
/// </summary>
public abstract class EntitySpawner : RoomEventObserver
{
	public delegate void OnSpawnedFunc(Entity ent);

	public event OnSpawnedFunc OnSpawnedEntity;

	/// <summary>
	/// False for a spawner that has nothing to put in; it is not counted.
	/// </summary>
	public abstract bool ValidSpawner { get; }

	/// <summary>
	/// How many entities one spawn puts in.
	/// </summary>
	public abstract int TargetSpawnCount { get; }

	protected void SendSpawned(Entity ent)
	{
		if (OnSpawnedEntity != null)
			OnSpawnedEntity(ent);
	}
}
