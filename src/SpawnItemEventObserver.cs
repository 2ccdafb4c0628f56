using UnityEngine;

/// <summary>
/// Puts its item into the room at this object when its trigger fires or its action goes off, and
/// tells its listeners of the item (a PickupItemTrigger waits for it to be picked up).
/// </summary>
public class SpawnItemEventObserver : RoomEventObserver
{
	public delegate void OnSpawnedFunc(Item item, SpawnItemEventObserver spawner);

	public event OnSpawnedFunc OnSpawn;

	[SerializeField]
	private Item _item;

	private void DoSpawn()
	{
		Item item = ItemFactory.Instance.GetItem(_item, null, transform.position, true);
		if (OnSpawn != null)
			OnSpawn(item, this);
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
