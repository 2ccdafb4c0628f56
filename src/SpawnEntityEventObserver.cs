using UnityEngine;

/// <summary>
/// Spawns its entity at its own position and facing when its trigger or action fires. It can
/// spawn again only once the entity it spawned last is gone or dead.
/// </summary>
[AddComponentMenu("Ittle 2/Room/Event observers/Spawn entity observer")]
public class SpawnEntityEventObserver : RoomEventObserver
{
	[SerializeField]
	private Entity _entity;

	private Entity current;

	public bool CanSpawn
	{
		get { return current == null || current.InactiveOrDead; }
	}

	protected override void OnFire(bool fast)
	{
		if(_entity == null || !CanSpawn)
			return;
		current = EntityFactory.Instance.GetEntity(_entity, null, transform.position);
		current.TurnTo(transform.forward, 0);
	}
}
