/*
 * Pools Items, copying the prefab's scale and rotation into new instances and calling the item's
 * Activate when it is handed out and its Deactivate when the factory deactivates it.
 */
using UnityEngine;

public class ItemFactory : ComponentFactory<Item>
{
    private static ItemFactory instance;

    protected override void InitObject(Item obj, Item prefab)
    {
        obj.transform.localScale = prefab.transform.localScale;
        obj.transform.localRotation = prefab.transform.localRotation;
    }

    protected override void ActivateObject(Item obj)
    {
        obj.Activate();
    }

    protected override void DeactivateObject(Item obj)
    {
        obj.Deactivate();
    }

    public Item GetItem(Item prefab, Transform parent, Vector3 P, bool inRoom)
    {
        Item ret = GetObject(prefab, parent, P);

        // Only an item spawned without a parent is moved into the room at P; if no room contains
        // P, the item stays at the scene root.
        if (inRoom && parent == null)
        {
            LevelRoom room = LevelRoom.GetRoomForPosition(P, null);

            if (room != null)
                ret.transform.parent = room.transform;
        }

        return ret;
    }

    public static ItemFactory Instance
    {
        get
        {
            if (instance == null)
                instance = SystemRoot.FindOrMakeSystemObject<ItemFactory>("ItemFactory", true);

            return instance;
        }
    }
}
