using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Puts its entities in when its trigger fires or its action goes off: _count of them, spread
/// evenly on a circle of _radius around this object (all on it with radius 0), facing as it does.
/// It spawns again only once all the entities it put in are dead or gone. They go with its room
/// when the room is left, as the room's other objects do, so the room starts afresh on return.
/// </summary>
public class SpawnEntityEventObserver : EntitySpawner
{
	[SerializeField]
	private Entity _entity;
	[SerializeField]
	private int _count = 1;
	[SerializeField]
	private float _radius;

	private List<Entity> spawned = new List<Entity>();
	private LevelRoom room;

	protected override void Awake()
	{
		base.Awake();
		room = TransformUtility.FindInParents<LevelRoom>(transform);
		if (room != null)
			room.OnDeactivateDone += RemoveSpawned;
	}

	protected override void OnDestroy()
	{
		if (room != null)
			room.OnDeactivateDone -= RemoveSpawned;
		base.OnDestroy();
	}

	private void RemoveSpawned()
	{
		for (int i = 0; i < spawned.Count; i++)
		{
			if (spawned[i] != null)
			{
				spawned[i].LocalEvents.DeathListener -= EntityDied;
				spawned[i].Deactivate();
			}
		}
		spawned.Clear();
	}

	public override bool ValidSpawner
	{
		get { return _entity != null && _count > 0; }
	}

	public override int TargetSpawnCount
	{
		get { return _count; }
	}

	/// <summary>
	/// True while the spawner has something to put in and none of the entities it put in is still
	/// alive.
	/// </summary>
	public bool CanSpawn
	{
		get
		{
			if (!ValidSpawner)
				return false;

			for (int i = 0; i < spawned.Count; i++)
			{
				if (spawned[i] != null && !spawned[i].InactiveOrDead)
					return false;
			}
			return true;
		}
	}

	private void EntityDied(Entity ent)
	{
		ent.LocalEvents.DeathListener -= EntityDied;
		spawned.Remove(ent);
	}

	private void DoSpawn()
	{
		if (!CanSpawn)
			return;

		spawned.Clear();
		for (int i = 0; i < _count; i++)
		{
			Vector3 pos = transform.position + Quaternion.AngleAxis(360f * i / _count, Vector3.up) * transform.forward * _radius;
			Entity ent = EntityFactory.Instance.GetEntity(_entity, room != null ? room.transform : null, pos);
			ent.TurnTo(transform.forward, 0);
			ent.LocalEvents.DeathListener += EntityDied;
			spawned.Add(ent);
			SendSpawned(ent);
		}
	}

	protected override void OnActivate(bool activate)
	{
		if (activate)
			DoSpawn();
	}

	/// <summary>
	/// A fast fire (an action replayed as the room comes back) spawns nothing.
	/// </summary>
	protected override void OnFire(bool fast)
	{
		if (!fast)
			DoSpawn();
	}
}
