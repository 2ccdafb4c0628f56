/*
 * Drives the game from standard input with no one at the keyboard. Main hooks scene building to
 * Scenes.Load, loads the first scene, then reads one command per line until input ends or quit is
 * given. The press and hold commands go through Hold, which sets a key in Input for a run of
 * frames and then releases it; run steps the engine directly, and every frame passes through
 * Engine.Step. After each accepted command, PrintState writes one bracketed line whose tail comes
 * from Describe, which reports the first kind of scene content it finds.
 */
using System;
using UnityEngine;

/// <summary>
/// The host: does the engine's part. It loads the title scene, then turns plain commands from
/// standard input into key presses and frames, printing the log and a state line after each.
/// </summary>
public static class Host
{
    public static void Main(string[] args)
    {
        // Scenes.Load builds the named scene in code, and for a name it does not know it only logs
        // a warning.
        Engine.SceneLoader = Scenes.Load;
        // A start at a named scene reads the saves first, as the title would have.
        if (args.Length > 0)
            StartMenu.InitGame(Resources.Load<SaverOwner>("Saves/Main"), Resources.Load<MappedInput>("Input/Main"), Resources.Load<TextLoader>("Texts/Main"));
        Application.LoadLevel(args.Length > 0 ? args[0] : Scenes.Title);
        // One frame is stepped before the first state line is printed.
        Engine.Step();
        PrintState();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            // A frame count that is no number, or press or hold without a key, gets the usage line.
            int at = words[0] == "run" ? 1 : 2, count = 0;
            // For example, "hold Space 10" reads words[2] and gives count 10, and "run 5" reads
            // words[1]. "hold Space" leaves count at 0. "quit now" and "run x" both fall to the
            // usage line, while "press Space 5" parses the 5 but press ignores it.
            bool slip = words.Length > at && !int.TryParse(words[at], out count)
                || words.Length < 2 && (words[0] == "press" || words[0] == "hold");
            switch (slip ? "" : words[0])
            {
                case "press": Hold(words[1], 1); break;
                // A missing, zero or negative frame count holds the key for 30 frames.
                case "hold": Hold(words[1], count > 0 ? count : 30); break;
                // "run 0" or a negative count steps no frame but still prints the state.
                case "run": Run(words.Length > 1 ? count : 1); break;
                case "state": break;
                case "quit": Engine.Quit(); return;
                // continue skips the state line after an unknown or malformed command.
                default: Console.WriteLine("commands: press KEY | hold KEY [FRAMES] | run [FRAMES] | state | quit"); continue;
            }
            PrintState();
        }
        // Running out of input quits the engine, just as the quit command does.
        Engine.Quit();
    }

    /// <summary>
    /// The key name is matched to KeyCode ignoring case. The key stays down for the given frames,
    /// and one more frame runs after release, so press takes two frames in all. An unknown name
    /// steps nothing, though the caller still prints the state.
    /// </summary>
    static void Hold(string keyName, int frames)
    {
        KeyCode key;
        if (!Enum.TryParse(keyName, true, out key))
        {
            Console.WriteLine("unknown key: " + keyName);
            return;
        }
        Input.SetKey(key, true);
        Run(frames);
        Input.SetKey(key, false);
        Run(1);
    }

    static void Run(int frames)
    {
        for (int i = 0; i < frames; i++) Engine.Step();
    }

    static void PrintState()
    {
        Console.WriteLine("[scene " + Application.loadedLevelName + " | frame " + Time.frameCount + " | time " + Time.time.ToString("0.00") + "s | " + Describe() + "]");
    }

    static string Describe()
    {
        // The checks run in a fixed order and the first hit wins: snowboard rider, snowboard
        // title, brawler pawns, a GUI window, then a level. A level's line gathers the player,
        // AI-driven entities, camera, music and dialogue.
        Minigames.Snowboard.Player rider = UnityEngine.Object.FindObjectOfType<Minigames.Snowboard.Player>();
        if (rider != null) return "rider at " + rider.transform.position + (rider.IsOnGround() ? " riding" : " in the air or down");
        if (UnityEngine.Object.FindObjectOfType<Minigames.Snowboard.ScreenTitle>() != null) return "snowboard title";
        SmashPawn[] pawns = UnityEngine.Object.FindObjectsOfType<SmashPawn>();
        if (pawns.Length > 0) return string.Join(", ", Array.ConvertAll(pawns, p => p.name + " at " + p.transform.position + " " + p.damage + "%"));
        GuiWindow window = UnityEngine.Object.FindObjectOfType<GuiWindow>();
        if (window != null) return "window " + window.name + " shown";
        LevelRoot level = UnityEngine.Object.FindObjectOfType<LevelRoot>();
        if (level != null) return "level with " + level.AllRooms().Count + " room(s)" + (level.CurrentRoom != null ? ", in " + level.CurrentRoom.RoomName : "") + DescribePlayer() + DescribeEnemies() + DescribeCameraAndMusic() + DescribeDialogue();
        return "nothing shown";
    }

    static string DescribeCameraAndMusic()
    {
        string text = "";
        FollowTransform cam = UnityEngine.Object.FindObjectOfType<FollowTransform>();
        if (cam != null)
        {
            Vector3 c = cam.transform.position;
            text += " | camera at (" + c.x.ToString("0.00") + ", " + c.y.ToString("0.00") + ", " + c.z.ToString("0.00") + ")";
        }
        if (MusicPlayer.InstanceExists && MusicPlayer.Instance.CurrentSong != null)
            text += " | music " + MusicPlayer.Instance.CurrentSong.SongName;
        return text;
    }

    /// <summary>The line the dialogue window shows while one is open, and whether the game is paused.</summary>
    static string DescribeDialogue()
    {
        DialogueText text = UnityEngine.Object.FindObjectOfType<DialogueText>();
        if (text == null) return "";
        // An inactive text mesh means the window has no line to show yet, so it is reported as
        // opening.
        return " | dialogue" + (text.Mesh.gameObject.activeSelf ? " \"" + text.Mesh.Text + "\"" : " opening")
            + (ObjectUpdater.Instance.IsPaused() ? ", game paused" : "");
    }

    static string DescribePlayer()
    {
        PlayerSpawner spawner = UnityEngine.Object.FindObjectOfType<PlayerSpawner>();
        Entity player = spawner != null ? spawner.Player : null;
        if (player == null) return "";
        // Only the x and z of the facing vector are printed, to one decimal.
        Vector3 p = player.WorldPosition, f = player.ForwardVector;
        EntityAction action = player.CurrentAction;
        return " | player at (" + p.x.ToString("0.00") + ", " + p.y.ToString("0.00") + ", " + p.z.ToString("0.00") + ") facing ("
            + f.x.ToString("0.0") + ", " + f.z.ToString("0.0") + ")" + (action != null ? ", in action " + action.ActionName : "")
            + DescribeHp(player) + DescribeVariables(player);
    }

    /// <summary>The player's variables that the HUD's key counter and its lamp button show and set.</summary>
    static string DescribeVariables(Entity player)
    {
        string text = "";
        foreach (string name in new[] { "keys", "lamp" })
            if (player.HasStateVariable(name)) text += ", " + name + " " + player.GetStateVariable(name);
        return text;
    }

    /// <summary>The entities the level's AI controllers drive, where they are and what they do.</summary>
    static string DescribeEnemies()
    {
        string text = "";
        foreach (Entity ent in UnityEngine.Object.FindObjectsOfType<Entity>())
        {
            AIController ai = ent.GetComponent<AIController>();
            // Only entities whose own AIController reports driving them are listed.
            if (ai == null || !ai.HasEntity(ent)) continue;
            Vector3 p = ent.WorldPosition;
            EntityAction action = ent.CurrentAction;
            text += " | " + ent.name + " at (" + p.x.ToString("0.00") + ", " + p.z.ToString("0.00") + ")"
                + (action != null ? ", in action " + action.ActionName : "") + DescribeHp(ent);
        }
        return text;
    }

    static string DescribeHp(Entity ent)
    {
        Killable killable = ent.GetEntityComponent<Killable>();
        return killable != null ? ", hp " + killable.CurrentHp : "";
    }
}
