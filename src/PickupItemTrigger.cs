/*
 * Fires when an item produced by a linked spawner is picked up. On activation, if neither fired
 * nor disabled, it subscribes to the spawner; each spawned item gets a pickup handler, and a
 * pickup fires the trigger. Deactivation and disabling remove both subscriptions.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Triggers/Pick up item trigger")]
public class PickupItemTrigger : RoomTrigger
{	
	protected override void DoActivate(LevelRoom room)
	{
		base.DoActivate(room);

		if (_spawner != null && !IsFired && !IsDisabled) {
			if (onSpawned == null) {
				// Delegates are stored so the same instances can be removed later.
				onSpawned = ItemSpawned;
			}
			
			_spawner.OnSpawn += onSpawned;
		}
	}

	protected override void DoDeactivate(LevelRoom room)
	{
		Unregister();

		base.DoDeactivate(room);
	}
	
	protected override void OnDisableTrigger(bool fast)
	{
		Unregister();
	}
	
	void Unregister()
	{
		if (_spawner != null && onSpawned != null) {
			_spawner.OnSpawn -= onSpawned;
		}
		
		if (trackItem != null) {
			trackItem.OnPickedUp -= onPickedup;
			trackItem = null;
		}
	}
	
	void ItemSpawned(Item item, SpawnItemEventObserver spawner)
	{
		if (onPickedup == null) {
			onPickedup = PickedUp;
		}
		
		item.OnPickedUp += onPickedup;
		// Only the most recent item is kept for removal in Unregister.
		trackItem = item;
	}
	
	void PickedUp(Item item, Entity ent)
	{
		trackItem = null;
		item.OnPickedUp -= onPickedup;
		Fire();
	}

	[SerializeField]
	SpawnItemEventObserver _spawner;
	
	
	Item.OnPickedUpFunc onPickedup;
	SpawnItemEventObserver.OnSpawnedFunc onSpawned;
	
	Item trackItem;
}
