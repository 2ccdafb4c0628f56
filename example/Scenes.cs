using UnityEngine;

/// <summary>
/// What the game's scene files hold, built in code: the title scene and the main level scene.
/// </summary>
public static class Scenes
{
    public const string Title = "Title";
    public const string Main = "Main";

    public static void Load(string name)
    {
        switch (name)
        {
            case Title: BuildTitle(); break;
            case Main: BuildMain(); break;
            default: Debug.LogWarning("No such scene: " + name); break;
        }
    }

    /// <summary>The start menu with its saver, input, texts and start layout.</summary>
    public static StartMenu BuildTitle()
    {
        GameObject go = new GameObject("StartMenu");
        go.SetActive(false);
        StartMenu menu = go.AddComponent<StartMenu>();
        Serialized.Set(menu, "_layout", Resources.Load<GameObject>("Menus/Start"));
        Serialized.Set(menu, "_layoutIsPrefab", true);
        Serialized.Set(menu, "_mainScene", Main);
        Serialized.Set(menu, "_saver", Resources.Load<SaverOwner>("Saves/Main"));
        Serialized.Set(menu, "_input", Resources.Load<MappedInput>("Input/Main"));
        Serialized.Set(menu, "_texts", Resources.Load<TextLoader>("Texts/Main"));
        go.SetActive(true);
        return menu;
    }

    /// <summary>
    /// The level: a LevelRoot with its LevelData and two rooms, the collision world with the rooms'
    /// floors, and the spawner that puts the player in. In the first room a plate opens the door
    /// to the second: the plate's touch trigger fires the room action, whose observer hides the
    /// door.
    /// </summary>
    public static LevelRoot BuildMain()
    {
        GameObject level = new GameObject("Level");
        level.AddComponent<LevelData>();
        LevelRoot root = level.AddComponent<LevelRoot>();
        GameObject room = Room(level, "Room1", Vector3.zero).gameObject;
        new GameObject("World").AddComponent<BC_World>();
        Box(room.transform, "Floor", new Vector3(0, -0.5f, 0), new Vector3(10, 0.5f, 10), FloorLayer, false);

        LevelRoom secondRoom = Room(level, "Room2", new Vector3(0, 0, 20));
        Box(secondRoom.transform, "Floor", new Vector3(0, -0.5f, 20), new Vector3(10, 0.5f, 10), FloorLayer, false);
        GameObject door = Box(room.transform, "Door", new Vector3(0, 1, 9.5f), new Vector3(10, 1, 0.5f), WallLayer, false).gameObject;

        GameObject actionObj = new GameObject("DoorAction");
        actionObj.SetActive(false);
        actionObj.transform.SetParent(room.transform, false);
        actionObj.AddComponent<RoomObject>();
        DummyAction action = actionObj.AddComponent<DummyAction>();
        DisableEventObserver opener = actionObj.AddComponent<DisableEventObserver>();
        Serialized.Set(opener, "_action", action);
        Serialized.Set(opener, "_objectsToDisable", new[] { door });
        actionObj.SetActive(true);

        BC_ColliderAABB plate = Box(room.transform, "Plate", new Vector3(0, 0.5f, 4), new Vector3(0.5f, 0.5f, 0.5f), TriggerLayer, true);
        plate.gameObject.SetActive(false);
        plate.gameObject.AddComponent<RoomObject>();
        Serialized.Set(plate.gameObject.AddComponent<TouchTrigger>(), "_targets", new RoomAction[] { action });
        plate.gameObject.SetActive(true);

        GameObject spawnerObj = new GameObject("PlayerSpawner");
        spawnerObj.SetActive(false);
        PlayerSpawner spawner = spawnerObj.AddComponent<PlayerSpawner>();
        Serialized.Set(spawner, "_playerPrefab", Resources.Load<Entity>("Player/Player"));
        Serialized.Set(spawner, "_cameraPrefab", Resources.Load<GameObject>("Player/Camera"));
        Serialized.Set(spawner, "_controllerPrefab", Resources.Load<PlayerController>("Player/Controller"));
        spawnerObj.SetActive(true);
        return root;
    }

    static LevelRoom Room(GameObject level, string name, Vector3 pos)
    {
        GameObject room = new GameObject(name);
        room.SetActive(false);
        room.transform.SetParent(level.transform, false);
        room.transform.position = pos;
        LevelRoom levelRoom = room.AddComponent<LevelRoom>();
        Serialized.Set(levelRoom, "_bounds", new Bounds(new Vector3(0, 2, 0), new Vector3(20, 6, 20)));
        room.SetActive(true);
        return levelRoom;
    }

    static BC_ColliderAABB Box(Transform parent, string name, Vector3 pos, Vector3 extents, int layer, bool trigger)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.layer = layer;
        go.transform.SetParent(parent, false);
        go.transform.position = pos;
        BC_ColliderAABB box = go.AddComponent<BC_ColliderAABB>();
        Serialized.Set(box, "_extents", extents);
        Serialized.Set(box, "_isStatic", true);
        Serialized.Set(box, "_isTrigger", trigger);
        go.SetActive(true);
        return box;
    }

    /// <summary>The layer of the level's floors, which entities stand on.</summary>
    public const int FloorLayer = 8;

    /// <summary>The layers of walls and of trigger areas, which the player collides with.</summary>
    public const int WallLayer = 9, TriggerLayer = 11;
}
