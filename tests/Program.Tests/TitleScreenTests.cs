/*
 * Drives the title screen and the console host. StartTitle loads the Title scene through
 * Scenes.Load and runs two frames. Pressing Return is expected to reach Main, or to show Loading
 * while the IO backend is not ready. The Start helper runs Host.Main with typed commands on a
 * swapped stdin and stdout, and the tests check its output and the global save file it writes on
 * quit.
 */
using static TestScene;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class TitleScreenTests
{
    static void StartTitle()
    {
        TestScene.Fresh();
        // The scene loader is set before LoadLevel, so Title is built by Scenes.Load.
        Engine.SceneLoader = Scenes.Load;
        Application.LoadLevel(Scenes.Title);
        Engine.Step();
        Engine.Step();
    }

    [Fact]
    public void ConfirmOnTheTitleLoadsTheMainScene()
    {
        StartTitle();
        GuiWindow window = Object.FindObjectOfType<GuiWindow>();
        Assert.NotNull(window);
        Assert.Equal("Press Start", window.transform.Find("btnStart").GetComponent<TextMesh>().text);

        Press(KeyCode.Return);

        // Confirm moves to Main, which has a LevelRoot with two rooms.
        Assert.Equal(Scenes.Main, Application.loadedLevelName);
        Assert.NotNull(Object.FindObjectOfType<LevelRoot>());
        Assert.Equal(2, Object.FindObjectOfType<LevelRoot>().AllRooms().Count);
        // Unity's equality makes a destroyed object compare equal to null, so this passes once the
        // title window is gone.
        Assert.True(window == null);
    }

    /// <summary>An IO backend that is not ready until the test says so.</summary>
    class SlowIO : DataIOBase
    {
        public bool ready;
        public SlowIO() : base(null) { }
        public override bool IsReady { get { return ready; } }
        public override bool Threadable { get { return false; } }
        public override bool CanCreateFiles { get { return false; } }
        public override string GetSaverDirectory() { return ""; }
        public override string FinalizePath(string path) { return path; }
        public override List<SaveFileData> GetAvailableSavers(string pattern) { return new List<SaveFileData>(); }
        public override string GetFreeSaverPath(string pattern) { return pattern; }
        protected override void DoWriteFile(string path, byte[] data) { }
        protected override byte[] DoReadData(string path) { return null; }
        protected override void DoCopyFile(string from, string to) { }
        protected override void DoDeleteFile(string path) { }
        protected override bool DoFileExists(string path) { return false; }
    }

    [Fact]
    public void ConfirmWhileSavesLoadShowsLoadingAndProceedsWhenReady()
    {
        // Swaps DataFileIO's private static current for the slow backend, and sets it back to null
        // in the finally block.
        FieldInfo current = typeof(DataFileIO).GetField("current", BindingFlags.NonPublic | BindingFlags.Static);
        SlowIO io = new SlowIO();
        current.SetValue(null, io);
        try
        {
            StartTitle();
            Transform label = Object.FindObjectOfType<GuiWindow>().transform.Find("loading/label");
            Assert.False(label.gameObject.activeSelf);

            Press(KeyCode.Return);

            Assert.Equal(Scenes.Title, Application.loadedLevelName);
            // Still on Title, the loading label has turned on and reads "Loading...".
            Assert.True(label.gameObject.activeSelf);
            Assert.Equal("Loading...", label.GetComponent<TextMesh>().text);

            io.ready = true;
            Engine.Step();
            Engine.Step();
            // Once the backend is ready, two frames are enough to reach Main.
            Assert.Equal(Scenes.Main, Application.loadedLevelName);
        }
        finally
        {
            current.SetValue(null, null);
        }
    }
    /// <summary>Runs the start with the given commands typed, and returns what it printed.</summary>
    static string Start(string commands, params string[] args)
    {
        // The old stdin and stdout are kept and put back in finally, even if Host.Main throws.
        System.IO.TextReader stdin = System.Console.In;
        System.IO.TextWriter stdout = System.Console.Out;
        StringWriter output = new StringWriter();
        try
        {
            System.Console.SetIn(new StringReader(commands));
            System.Console.SetOut(output);
            Host.Main(args);
        }
        finally
        {
            System.Console.SetIn(stdin);
            System.Console.SetOut(stdout);
        }
        return output.ToString();
    }

    static string FreshSaves()
    {
        string dir = TestScene.Fresh();
        ShippedDataTests.Restart();
        return dir;
    }

    [Fact]
    public void TheStartAnswersATypingSlipWithTheUsageLineAndGoesOnToItsQuitSave()
    {
        FreshSaves();
        // "press" without a key, "run abc" and "hold Return xx" each print the usage line, three
        // in all. "run 2" then prints the frame 3 status line, and quit saves the global data.
        string[] lines = Start("press\nrun abc\nhold Return xx\nrun 2\nquit\n").Split('\n');
        Assert.Equal(3, System.Array.FindAll(lines, l => l.StartsWith("commands: press KEY")).Length);
        Assert.Contains(lines, l => l.StartsWith("[scene Title | frame 3"));
        Assert.Contains(lines, l => l.Contains("Global data saved successfully"));
    }

    [Fact]
    public void AStartAtANamedSceneReadsTheSavesSoItsQuitKeepsThem()
    {
        string saves = FreshSaves();
        // A global save that maps Up to key I.
        File.WriteAllText(Path.Combine(saves, "global.id2"), "id2\n2\nglobal\n\n{\n  buttonMap {\n    Up {\n      keys: I;\n    }\n  }\n}\n");
        Start("run 2\nquit\n", Scenes.KeyTest);
        // After starting at KeyTest and quitting, the saved file still holds that mapping.
        Assert.Contains("keys: I;", File.ReadAllText(Path.Combine(saves, "global.id2")));
    }
}
