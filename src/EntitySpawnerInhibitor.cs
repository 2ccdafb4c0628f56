/*
 * Inhibits firing whenever the linked spawn observer reports that it cannot spawn.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Triggers/Inhibitors/Entity Spawner Inhibitor")]
public class EntitySpawnerInhibitor : RoomTriggerInhibitor
{
	protected override bool DoInhibitFire(RoomTrigger trigger)
	{
		return !_spawner.CanSpawn;
	}
	
	[SerializeField]
	SpawnEntityEventObserver _spawner;
}
