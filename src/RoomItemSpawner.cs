/*
 * Periodically spawns copies of a configured item at random points around this object while its
 * room is active. Each update counts down a timer; when it runs out, the timer is reset to a
 * random spawn time and one item is spawned if the limit allows. With respawn on, the limit
 * applies to currently live tracked items, so despawned or deactivated items free their slots.
 * With respawn off, it applies to the total spawned since activation. Spawned items sit in a list
 * of reusable slots, and a despawn callback clears an item's slot.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Room item spawner")]
public class RoomItemSpawner : RoomObjectComponent, IUpdatable
{
    [SerializeField]
    private Range _spawnRadius;
    [SerializeField]
    private Range _spawnHeight;
    [SerializeField]
    private Range _spawnTime;
    [SerializeField]
    private int _maxCount;

    [SerializeField]
    private bool _respawn = true;

    [SerializeField]
    private Item _item;

    // instance
    private float timer;
    private int totalSpawned;

    /// <summary>
    /// Each slot holds one spawned item. A null or inactive entry counts as free and is reused by
    /// GetFreeIndex, so the list only grows when every slot is live.
    /// </summary>
    private List<Item> trackedItems = new List<Item>();

    /// <summary>
    /// Cached once in DoEnable, so the same delegate instance is added to each item's OnDespawn and
    /// later removed from it.
    /// </summary>
    private Item.OnDespawnFunc onItemDespawn;

    // functions
    void IUpdatable.UpdateObject()
    {
        timer -= Time.deltaTime;
        if(timer <= 0.0f)
        {
            timer = _spawnTime.randomValue;
            // In respawn mode the cap is on live items: with _maxCount 3 and one of three items
            // despawned, the next timer expiry spawns a replacement. Otherwise the cap is the
            // lifetime total since activation.
            if(_respawn)
            {
                if (GetValidCount(trackedItems) < _maxCount)
                {
                    SpawnItem();
                }
            }
            else if (totalSpawned < _maxCount)
            {
                SpawnItem();
            }
        }
    }

    private static bool IsValid(Item item)
    {
        return item != null && item.gameObject.activeInHierarchy;
    }

    private static int GetFreeIndex(List<Item> trackers)
    {
        for (int i = 0; i < trackers.Count; ++i)
        {
            if (!IsValid(trackers[i]))
            {
                return i;
            }
        }

        var ind = trackers.Count;
        trackers.Add(null);
        return ind;
    }

    private static int GetValidCount(List<Item> trackers)
    {
        var res = 0;
        for(int i = trackers.Count - 1; i >= 0; --i)
        {
            if(IsValid(trackers[i]))
            {
                res += 1;
            }
        }

        return res;
    }

    private void ItemDespawn(Item item)
    {
        for(int i = trackedItems.Count - 1; i >= 0; --i)
        {
            if(trackedItems[i] == item)
            {
                trackedItems[i] = null;
            }
        }
    }

    private void SpawnItem()
    {
        Vector3 pos = transform.position;

        // This takes a random direction and flattens it onto the horizontal plane. Normalizing
        // then scales it to a random radius, and the height is set separately.
        var unit = Random.onUnitSphere;
        unit.y = 0.0f;

        unit = unit.normalized * _spawnRadius.randomValue;
        unit.y = _spawnHeight.randomValue;

        // The slot is reserved before the item exists. When every slot is live, a null placeholder
        // is appended and filled once the item is created.
        var ind = GetFreeIndex(trackedItems);
        var item = ItemFactory.Instance.GetItem(_item, null, pos + unit, true);
        item.OnDespawn += onItemDespawn;
        trackedItems[ind] = item;

        totalSpawned += 1;
    }
    protected override void DoEnable(RoomObject owner)
    {
        onItemDespawn = ItemDespawn;
    }

    protected override void DoActivate(LevelRoom room)
    {
        // Reactivation forgets previous items and resets the lifetime count, so a non-respawning
        // spawner can spawn _maxCount items again.
        timer = _spawnTime.randomValue;
        for(int i = trackedItems.Count - 1; i >= 0; --i)
        {
            trackedItems[i] = null;
        }

        totalSpawned = 0;
    }

    protected override void OnDisable()
    {
        for(int i = trackedItems.Count - 1; i >= 0; --i)
        {
            // Only live items are unsubscribed; cleared slots hold null.
            if(IsValid(trackedItems[i]))
            {
                trackedItems[i].OnDespawn -= onItemDespawn;
            }
        }
        base.OnDisable();
    }
}
