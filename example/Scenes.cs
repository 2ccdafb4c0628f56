using Minigames.Snowboard;
using UnityEngine;

/// <summary>
/// What the game's scene files hold, built in code: the title scene, the main level scene, the
/// minigame loader, the snowboard minigame's title and slope, the brawler prototype's arena and the
/// key test screen.
/// </summary>
public static class Scenes
{
    public const string Title = "Title";
    public const string Main = "Main";
    public const string SnowboardTitle = "SnowboardTitle";
    public const string Snowboard = "Snowboard";
    public const string Smash = "Smash";
    public const string MinigameLoaderScene = "minigame_loader";
    public const string KeyTest = "KeyTest";

    public static void Load(string name)
    {
        switch (name)
        {
            case Title: BuildTitle(); break;
            case Main: BuildMain(); break;
            case SnowboardTitle: BuildSnowboardTitle(); break;
            case Snowboard: BuildSnowboard(); break;
            case Smash: BuildSmash(); break;
            case MinigameLoaderScene: BuildMinigameLoader(); break;
            case KeyTest: BuildKeyTest(); break;
            default: Debug.LogWarning("No such scene: " + name); break;
        }
    }

    /// <summary>The start menu with its saver, input, texts and start layout.</summary>
    public static StartMenu BuildTitle()
    {
        StartMenu menu = Menu<StartMenu>("Menus/Start", "_texts");
        Serialized.Set(menu, "_mainScene", Main);
        menu.gameObject.SetActive(true);
        return menu;
    }

    /// <summary>A menu, not yet active, with its layout prefab, saver, input and texts (in the named field).</summary>
    static T Menu<T>(string layout, string textsField) where T : MonoBehaviour
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        T menu = go.AddComponent<T>();
        Serialized.Set(menu, "_layout", Resources.Load<GameObject>(layout));
        Serialized.Set(menu, "_layoutIsPrefab", true);
        Serialized.Set(menu, "_saver", Resources.Load<SaverOwner>("Saves/Main"));
        Serialized.Set(menu, "_input", Resources.Load<MappedInput>("Input/Main"));
        Serialized.Set(menu, textsField, Resources.Load<TextLoader>("Texts/Main"));
        return menu;
    }

    /// <summary>
    /// The level: a LevelRoot with its LevelData and two rooms, the collision world with the rooms'
    /// floors, the spawner that puts the player in (its camera follows the player) and the player's HUD,
    /// an enemy patrolling its path, and the level's music. In the first room a plate opens the door to
    /// the second: the plate's touch trigger fires the room action, whose observer hides the door.
    /// The action plays the intro dialogue as well, on the overlay camera; a plate behind the player's
    /// start starts the snowboard minigame, fading out on the screen fader.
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
        DialogueEventObserver talk = actionObj.AddComponent<DialogueEventObserver>();
        Serialized.Set(talk, "_action", action);
        Serialized.Set(talk, "_controller", Resources.Load<DialogueController>("Dialogue/Controller"));
        Serialized.Set(talk, "_dialogue", Resources.Load<Dialogue>("Dialogue/Intro"));
        actionObj.SetActive(true);

        BC_ColliderAABB plate = Box(room.transform, "Plate", new Vector3(0, 0.5f, 4), new Vector3(0.5f, 0.5f, 0.5f), TriggerLayer, true);
        plate.gameObject.SetActive(false);
        plate.gameObject.AddComponent<RoomObject>();
        Serialized.Set(plate.gameObject.AddComponent<TouchTrigger>(), "_targets", new RoomAction[] { action });
        plate.gameObject.SetActive(true);

        // The minigame's plate lies 2 behind its action's place, where the player comes back to, in
        // the line of the door plate.
        BC_ColliderAABB gamePlate = Box(room.transform, "MinigamePlate", new Vector3(0, 0, -4), new Vector3(0.5f, 0.5f, 0.5f), TriggerLayer, true);
        GameObject game = gamePlate.gameObject;
        game.SetActive(false);
        gamePlate.Center = new Vector3(0, 0.5f, -2);
        gamePlate.ResetShape();
        game.AddComponent<RoomObject>();
        DummyAction play = game.AddComponent<DummyAction>();
        StartMinigameEventObserver starter = game.AddComponent<StartMinigameEventObserver>();
        Serialized.Set(starter, "_action", play);
        Serialized.Set(starter, "_game", Resources.Load<MinigameData>("Minigames/Snowboard"));
        Serialized.Set(starter, "_saver", Resources.Load<SaverOwner>("Saves/Main"));
        Serialized.Set(game.AddComponent<TouchTrigger>(), "_targets", new RoomAction[] { play });
        game.SetActive(true);

        GameObject overlay = new GameObject("OverlayCamera");
        overlay.AddComponent<Camera>().orthographic = true;
        overlay.AddComponent<OverlayCamera>();
        Object.Instantiate(Resources.Load<GameObject>("Overlays/ScreenFader")).name = "ScreenFader";

        GameObject spawnerObj = new GameObject("PlayerSpawner");
        spawnerObj.SetActive(false);
        PlayerSpawner spawner = spawnerObj.AddComponent<PlayerSpawner>();
        Serialized.Set(spawner, "_playerPrefab", Resources.Load<Entity>("Player/Player"));
        Serialized.Set(spawner, "_cameraPrefab", Resources.Load<GameObject>("Player/Camera"));
        Serialized.Set(spawner, "_controllerPrefab", Resources.Load<PlayerController>("Player/Controller"));
        spawnerObj.SetActive(true);
        GameObject hud = new GameObject("HUD");
        hud.SetActive(false);
        EntityHUD entityHud = hud.AddComponent<EntityHUD>();
        Serialized.Set(entityHud, "_data", Resources.Load<EntityHUDData>("Hud/Data"));
        Serialized.Set(entityHud, "_input", Resources.Load<MappedInput>("Input/Main"));
        hud.SetActive(true);
        Enemy(room.transform);

        GameObject music = new GameObject("Music");
        music.SetActive(false);
        MusicActivator activator = music.AddComponent<MusicActivator>();
        Serialized.Set(activator, "_song", Resources.Load<MusicSong>("Music/Field"));
        Serialized.Set(activator, "_layer", Resources.Load<MusicLayer>("Music/LevelLayer"));
        Serialized.Set(activator, "_fadeTime", -1f);
        music.SetActive(true);
        return root;
    }

    /// <summary>
    /// The room's spawner, which puts in an enemy as the room is entered (its timer trigger fires
    /// at once), and the looping path the enemy patrols.
    /// </summary>
    static void Enemy(Transform room)
    {
        GameObject path = new GameObject("EnemyPath");
        path.transform.SetParent(room, false);
        foreach (Vector3 p in new[] { new Vector3(3, 0, 4), new Vector3(7, 0, 4), new Vector3(5, 0, 7) })
            Child(path.transform, "Point").position = p;
        Serialized.Set(path.AddComponent<PatrolPath>(), "_loop", true);
        GameObject spawner = new GameObject("EnemySpawner");
        spawner.SetActive(false);
        spawner.transform.SetParent(room, false);
        spawner.transform.position = new Vector3(3, 0, 4);
        spawner.AddComponent<RoomObject>();
        TimerTrigger enter = spawner.AddComponent<TimerTrigger>();
        Serialized.Set(enter, "_targets", new RoomAction[0]);
        Serialized.Set(enter, "_time", 0f);
        SpawnEntityEventObserver spawn = spawner.AddComponent<SpawnEntityEventObserver>();
        Serialized.Set(spawn, "_trigger", enter);
        Serialized.Set(spawn, "_entity", Resources.Load<Entity>("Enemies/Grunt"));
        spawner.SetActive(true);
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

    /// <summary>The scene between a level and a minigame: its loader starts the minigame once its animation has stopped.</summary>
    public static MinigameLoader BuildMinigameLoader()
    {
        GameObject go = new GameObject("MinigameLoader");
        go.SetActive(false);
        MinigameLoader loader = go.AddComponent<MinigameLoader>();
        Serialized.Set(loader, "_anim", go.AddComponent<Animation>());
        go.SetActive(true);
        return loader;
    }

    /// <summary>The minigame's title: confirm starts the slope, cancel ends the minigame.</summary>
    public static ScreenTitle BuildSnowboardTitle()
    {
        GameObject go = new GameObject("SnowboardTitle");
        go.SetActive(false);
        ScreenTitle title = go.AddComponent<ScreenTitle>();
        Serialized.Set(title, "_input", Resources.Load<MappedInput>("Input/Main"));
        Serialized.Set(title, "_startBtns", new[] { Resources.Load<InputButton>("Input/Confirm") });
        Serialized.Set(title, "_quitBtns", new[] { Resources.Load<InputButton>("Input/Cancel") });
        Serialized.Set(title, "_levelScene", Snowboard);
        go.SetActive(true);
        return title;
    }

    /// <summary>
    /// The slope (the x-y plane, downhill along -y, heights along -z): the rider steered by the
    /// move keys, trees and jumps scattered around it, the background, the following camera and the
    /// monster, which sends the rider back to the title.
    /// </summary>
    public static Player BuildSnowboard()
    {
        GameObject cam = new GameObject("Main Camera");
        cam.SetActive(false);
        cam.transform.position = new Vector3(0f, 0f, -10f);
        cam.AddComponent<Camera>();
        FollowCamera follow = cam.AddComponent<FollowCamera>();
        Serialized.Set(follow, "_fuzz", new Vector2(4f, 4f));

        GameObject rider = new GameObject("Rider");
        rider.SetActive(false);
        Transform gfx = Child(rider.transform, "Gfx");
        Transform body = Child(gfx, "Char");
        Transform board = Child(gfx, "Board");
        Animation anim = body.gameObject.AddComponent<Animation>();
        anim.clip = Resources.Load<AnimationClip>("Snowboard/Ride");
        ParticleSystem trick = Child(board, "TrickSparks").gameObject.AddComponent<ParticleSystem>();
        trick.enableEmission = false;
        Serialized.Set(follow, "_target", rider.transform);

        TouchController controller = rider.AddComponent<TouchController>();
        Serialized.Set(controller, "_camera", cam.GetComponent<Camera>());
        Serialized.Set(controller, "_track", rider.transform);
        Serialized.Set(controller, "_input", Resources.Load<MappedInput>("Input/Main"));
        Serialized.Set(controller, "_trickBtn", Resources.Load<InputButton>("Input/Confirm"));
        Serialized.Set(controller, "_quitBtn", Resources.Load<InputButton>("Input/Cancel"));

        GameObject monster = new GameObject("Monster");
        monster.SetActive(false);
        monster.transform.position = new Vector3(0f, 20f, 0f);
        Child(monster.transform, "Gfx");

        GameObject scenery = new GameObject("Scenery");
        scenery.SetActive(false);
        ObjectPositioner positioner = scenery.AddComponent<ObjectPositioner>();
        Serialized.Set(positioner, "_objectsPerType", 4);
        Serialized.Set(positioner, "_trackTrans", rider.transform);
        Serialized.Set(positioner, "_objects", new[] { Resources.Load<GameObject>("Snowboard/Tree"), Resources.Load<GameObject>("Snowboard/Jump") });
        Serialized.Set(positioner, "_size", new Vector2(10f, 10f));
        Serialized.Set(positioner, "_listeners", new[] { monster });

        Player player = rider.AddComponent<Player>();
        Serialized.Set(player, "_controller", controller);
        Serialized.Set(player, "_char", rider.AddComponent<CharacterController>());
        Serialized.Set(player, "_gfxRoot", gfx);
        Serialized.Set(player, "_charRoot", body);
        Serialized.Set(player, "_boardRoot", board);
        Serialized.Set(player, "_anim", anim);
        Serialized.Set(player, "_partR", Child(board, "SprayR").gameObject.AddComponent<ParticleSystem>());
        Serialized.Set(player, "_partL", Child(board, "SprayL").gameObject.AddComponent<ParticleSystem>());
        Serialized.Set(player, "_trickParts", trick);
        Serialized.Set(player, "_positioner", positioner);
        Serialized.Set(player, "_quackTime", new Range(2f, 5f));
        Serialized.Set(player, "_killAngle", 90f);
        Serialized.Set(player, "_killOffset", new Vector3(0f, -1f, 0f));

        Monster chaser = monster.AddComponent<Monster>();
        Serialized.Set(chaser, "_countdown", new Range(3f, 10f));
        Serialized.Set(chaser, "_target", player);
        Serialized.Set(chaser, "_gfx", monster.transform.Find("Gfx"));
        Serialized.Set(chaser, "_controller", monster.AddComponent<CharacterController>());
        Serialized.Set(chaser, "_killTime", 2f);
        Serialized.Set(chaser, "_returnScene", SnowboardTitle);
        Serialized.Set(chaser, "_camera", follow);

        GameObject back = new GameObject("Background");
        GameObject snow = new GameObject("Snow");
        snow.transform.SetParent(back.transform, false);
        snow.transform.position = new Vector3(0f, 0f, 1f);
        back.SetActive(false);
        ScrollBack scroll = back.AddComponent<ScrollBack>();
        Serialized.Set(scroll, "_backObj", snow);
        Serialized.Set(scroll, "_camTrans", cam.transform);
        Serialized.Set(scroll, "_size", new Vector2(20f, 20f));

        rider.SetActive(true);
        scenery.SetActive(true);
        monster.SetActive(true);
        back.SetActive(true);
        cam.SetActive(true);
        return player;
    }

    /// <summary>
    /// The brawler's arena: a floor between two walls and two players, the first on the arrow keys
    /// and keypad 1, the second on W, A, S, D and G. The camera looks along -z, so +x is left on screen.
    /// </summary>
    public static SmashUpdate BuildSmash()
    {
        GameObject cam = new GameObject("Camera");
        cam.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        Camera camera = cam.AddComponent<Camera>();
        camera.orthographic = true;

        GameObject walls = new GameObject("Walls");
        Wall(walls.transform, "Floor", new Vector3(0f, -0.5f, 0f), new Vector3(12f, 1f, 1f));
        Wall(walls.transform, "WallLeft", new Vector3(6.5f, 2f, 0f), new Vector3(1f, 6f, 1f));
        Wall(walls.transform, "WallRight", new Vector3(-6.5f, 2f, 0f), new Vector3(1f, 6f, 1f));

        GameObject pawns = new GameObject("Pawns");
        GameObject pawn = Resources.Load<GameObject>("Smash/Pawn");
        for (int i = 0; i < 2; i++)
        {
            SmashPawn p = Object.Instantiate(pawn, pawns.transform).GetComponent<SmashPawn>();
            p.name = "Player" + (i + 1);
            p.transform.position = new Vector3(i == 0 ? -2f : 2f, 0f, 0f);
            p.player = i;
            p.team = i;
        }

        GameObject arena = new GameObject("Smash");
        arena.SetActive(false);
        SmashUpdate smash = arena.AddComponent<SmashUpdate>();
        smash.Cam = camera;
        smash.pawns = pawns;
        smash.walls = walls;
        smash.movestep = 0.05f;
        ParticleSystem puff = Resources.Load<ParticleSystem>("Smash/Puff");
        smash.fx = new[] { puff, puff, puff, puff, puff };
        arena.SetActive(true);
        return smash;
    }

    /// <summary>The key test screen: the input's buttons with their keys, a row remapped by a click.</summary>
    public static TestGui BuildKeyTest()
    {
        TestGui gui = Menu<TestGui>("Menus/KeyTest", "_textLoader");
        gui.gameObject.SetActive(true);
        return gui;
    }

    static void Wall(Transform parent, string name, Vector3 position, Vector3 size)
    {
        Transform wall = Child(parent, name);
        wall.position = position;
        wall.gameObject.AddComponent<BoxCollider>().size = size;
    }

    static Transform Child(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.transform;
    }
}
