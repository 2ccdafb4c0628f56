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

    /// <summary>The level: a LevelRoot with its LevelData and one room.</summary>
    public static LevelRoot BuildMain()
    {
        GameObject level = new GameObject("Level");
        level.AddComponent<LevelData>();
        LevelRoot root = level.AddComponent<LevelRoot>();
        GameObject room = new GameObject("Room1");
        room.transform.SetParent(level.transform, false);
        room.AddComponent<LevelRoom>();
        return root;
    }
}
