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
    /// The level: a LevelRoot with its LevelData and one room, the collision world with the room's
    /// floor, the spawner that puts the player in, and an enemy patrolling its path.
    /// </summary>
    public static LevelRoot BuildMain()
    {
        GameObject level = new GameObject("Level");
        level.AddComponent<LevelData>();
        LevelRoot root = level.AddComponent<LevelRoot>();
        GameObject room = new GameObject("Room1");
        room.SetActive(false);
        room.transform.SetParent(level.transform, false);
        LevelRoom levelRoom = room.AddComponent<LevelRoom>();
        Serialized.Set(levelRoom, "_bounds", new Bounds(new Vector3(0, 2, 0), new Vector3(20, 6, 20)));
        room.SetActive(true);

        new GameObject("World").AddComponent<BC_World>();
        GameObject floor = new GameObject("Floor");
        floor.SetActive(false);
        floor.layer = FloorLayer;
        floor.transform.SetParent(room.transform, false);
        floor.transform.position = new Vector3(0, -0.5f, 0);
        BC_ColliderAABB floorBox = floor.AddComponent<BC_ColliderAABB>();
        Serialized.Set(floorBox, "_extents", new Vector3(10, 0.5f, 10));
        Serialized.Set(floorBox, "_isStatic", true);
        floor.SetActive(true);

        GameObject spawnerObj = new GameObject("PlayerSpawner");
        spawnerObj.SetActive(false);
        PlayerSpawner spawner = spawnerObj.AddComponent<PlayerSpawner>();
        Serialized.Set(spawner, "_playerPrefab", Resources.Load<Entity>("Player/Player"));
        Serialized.Set(spawner, "_cameraPrefab", Resources.Load<GameObject>("Player/Camera"));
        Serialized.Set(spawner, "_controllerPrefab", Resources.Load<PlayerController>("Player/Controller"));
        spawnerObj.SetActive(true);
        Enemy(room.transform);
        return root;
    }

    /// <summary>An enemy placed in the room with the looping path it patrols.</summary>
    static Entity Enemy(Transform room)
    {
        GameObject path = new GameObject("EnemyPath");
        path.transform.SetParent(room, false);
        foreach (Vector3 p in new[] { new Vector3(3, 0, 4), new Vector3(7, 0, 4), new Vector3(5, 0, 7) })
        {
            GameObject point = new GameObject("Point");
            point.transform.SetParent(path.transform, false);
            point.transform.position = p;
        }
        Serialized.Set(path.AddComponent<PatrolPath>(), "_loop", true);
        Entity enemy = (Entity)Object.Instantiate(Resources.Load<Entity>("Enemies/Grunt"), new Vector3(3, 0, 4), Quaternion.identity);
        enemy.transform.SetParent(room, true);
        return enemy;
    }

    /// <summary>The layer of the level's floors, which entities stand on.</summary>
    public const int FloorLayer = 8;
}
