/*
 * Covers the platform listeners for achievements, game stats and leaderboards, mirroring of
 * save-file operations to the cloud uplink, module loading, resolution of platform class names,
 * and version formatting. Listener tests clear the listener's static instance with Statics.Clear
 * so that Instance builds a new one. They capture log output with LogCapture because the test
 * sinks report through log lines, which the assertions match. Stat names carry a fresh GUID per
 * run, so values kept in the Saves/Main savers from other runs never share their keys. Entity and
 * room tests trigger kills, variable changes and room events through EntityScene and RoomScene,
 * then read the same log lines and savers.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;
using static TestScene;

[Collection("engine")]
public class PlatformTests
{
	[Fact]
	public void AnAchievementUnlocksOnceThroughThePlatformSink()
	{
		TestScene.Fresh();
		// Clearing the static instance makes AchievementListener.Instance create a listener, which
		// the test expects to find as an object in the scene.
		Statics.Clear(typeof(AchievementListener), "instance");
		var boss = TestScene.Asset<AchievementId>("Boss");
		var chest = TestScene.Asset<AchievementId>("Chest");
		using (var log = new LogCapture())
		{
			IAchievementListener listener = AchievementListener.Instance;
			Assert.True(listener.IsActive);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<AchievementListener>());

			// Boss is unlocked twice and Chest once, but only one "unlocked Boss" line may appear:
			// a repeated unlock writes nothing.
			listener.UnlockAchievement(boss);
			listener.UnlockAchievement(boss);
			listener.UnlockAchievement(chest);

			// Captured lines carry their log type as a prefix ("Log: ", "Warning: ", "Error: "),
			// so exact matches include it.
			Assert.Single(log.Lines.FindAll(l => l == "Log: Hello we unlocked Boss"));
			Assert.True(log.Has("Hello we unlocked Chest"));
		}
	}

	[Fact]
	public void AGameStatIsStoredWhenItBeatsTheStoredOneOrAddsUp()
	{
		TestScene.Fresh();
		Statics.Clear(typeof(GameStatListener), "instance");
		// The "N" format gives 32 hex digits without hyphens, a key suffix that is unique to this
		// run.
		string run = Guid.NewGuid().ToString("N");
		var best = TestScene.Asset<GameStatId>("Best" + run, "_mode", GameStatId.TypeMode.Int);
		var share = TestScene.Asset<GameStatId>("Share" + run, "_mode", GameStatId.TypeMode.Percent);
		// With _isGlobal false the stat is stored under /local/gamestats instead of
		// /global/gamestats, as the loads below show.
		var kills = TestScene.Asset<GameStatId>("Kills" + run, "_mode", GameStatId.TypeMode.IncInt, "_isGlobal", false);
		using (var log = new LogCapture())
		{
			IGameStatListener listener = GameStatListener.Instance;
			Assert.True(listener.IsActive);
			// An Int stat keeps the best value. 5 is stored and pushed, 3 is lower and is skipped,
			// and 8 beats 5 and is pushed, giving "5", "8" and a stored 8.
			listener.PushStat(best, new GameStatListener.StatData(5));
			listener.PushStat(best, new GameStatListener.StatData(3));
			listener.PushStat(best, new GameStatListener.StatData(8));
			// Percent stats are fractions shown as percentages. 1/4 is pushed as 25 and 1/2 as 50,
			// while 1/3 (about 33) is below the stored 0.5 and is skipped.
			listener.PushStat(share, new GameStatListener.StatData(1, 4));
			listener.PushStat(share, new GameStatListener.StatData(1, 2));
			listener.PushStat(share, new GameStatListener.StatData(1, 3));
			// IncInt adds each value to the stored total (2 + 3 = 5) and pushes each increment,
			// not the running total.
			listener.PushStat(kills, new GameStatListener.StatData(2));
			listener.PushStat(kills, new GameStatListener.StatData(3));

			var saves = Resources.Load<SaverOwner>("Saves/Main");
			Assert.Equal(8, saves.GetSaver("/global/gamestats").LoadInt("Best" + run));
			Assert.Equal(0.5f, saves.GetSaver("/global/gamestats").LoadFloat("Share" + run));
			Assert.Equal(5, saves.GetSaver("/local/gamestats").LoadInt("Kills" + run));
			Assert.Equal(new[] { "5", "8" }, Pushed(log, "Best" + run));
			Assert.Equal(new[] { "25", "50" }, Pushed(log, "Share" + run));
			Assert.Equal(new[] { "2", "3" }, Pushed(log, "Kills" + run));
		}
	}

	/// <summary>
	/// Returns the tail of each captured line that starts with "Log: Pushing &lt;stat&gt;
	/// (GameStatId), ", in log order. For example "...(GameStatId), 8" yields "8".
	/// </summary>
	static string[] Pushed(LogCapture log, string stat)
	{
		string prefix = "Log: Pushing " + stat + " (GameStatId), ";
		return log.Lines.FindAll(l => l.StartsWith(prefix)).ConvertAll(l => l.Substring(prefix.Length)).ToArray();
	}

	[Fact]
	public void KillingATaggedEntityUnlocksItsAchievementOnceAndCountsTheKill()
	{
		TestScene.Fresh();
		Statics.Clear(typeof(AchievementListener), "instance");
		Statics.Clear(typeof(GameStatListener), "instance");
		EntityScene.Room();
		var slain = TestScene.Asset<AchievementId>("BossSlain");
		string run = Guid.NewGuid().ToString("N");
		var kills = TestScene.Asset<GameStatId>("Kills" + run, "_mode", GameStatId.TypeMode.IncInt, "_isGlobal", false);
		// Each foe is an entity with 2 max hp whose death carries the given tag. It also has an
		// achievement part that unlocks "slain" for the tag "boss" and a stat part that adds 1 to
		// kills.
		Func<string, Vector3, Entity> foe = (tag, pos) => EntityScene.Make("Foe", pos, 0,
			go => EntityScene.Add<Killable>(go, "_maxHp", 2f, "_deathData", new KillableOverrideData.DeathData { deathTag = tag }),
			go => EntityScene.Add<AchievementEntityDeath>(go, "_result", slain, "_tag", "boss"),
			go => EntityScene.Add<GameStatEntityDeath>(go, "_stat", kills, "_value", 1));
		Entity minion = foe("minion", new Vector3(3, 0, 0)), boss = foe("boss", Vector3.zero), twin = foe("boss", new Vector3(-3, 0, 0));

		using (var log = new LogCapture())
		{
			// The minion dies, but its tag is not "boss", so it may only count as a kill.
			EntityScene.Hit(minion, 5);
			Assert.False(log.Has("Hello we unlocked"));
			// One damage leaves the boss at 1 of 2 hp, so no unlock yet. The next hit kills it.
			EntityScene.Hit(boss, 1);
			Assert.False(log.Has("Hello we unlocked"));
			EntityScene.Hit(boss, 1);
			// The twin also dies with the "boss" tag, but the achievement line must still appear
			// only once.
			EntityScene.Hit(twin, 5);
			// Runs the engine for a second so the deaths are handled before the log is read.
			Engine.Run(1f);

			Assert.Single(log.Lines.FindAll(l => l == "Log: Hello we unlocked BossSlain"));
			// All three deaths push 1 each and the local total reaches 3, minion included.
			Assert.Equal(new[] { "1", "1", "1" }, Pushed(log, "Kills" + run));
		}
		Assert.Equal(3, Resources.Load<SaverOwner>("Saves/Main").GetSaver("/local/gamestats").LoadInt("Kills" + run));
	}

	[Fact]
	public void EntityVarsUnlockAtTheirTargetAndReportTheirShareAsAStat()
	{
		TestScene.Fresh();
		Statics.Clear(typeof(AchievementListener), "instance");
		Statics.Clear(typeof(GameStatListener), "instance");
		EntityScene.Room();
		var hoarder = TestScene.Asset<AchievementId>("Hoarder");
		string run = Guid.NewGuid().ToString("N");
		var share = TestScene.Asset<GameStatId>("Found" + run, "_mode", GameStatId.TypeMode.Percent);
		var sum = TestScene.Asset<ExpressionHolder>("Sum", "_valueExpr", "a + b");
		// Each variable counts up to its maxValue. "keys" is read directly, and the second entry
		// evaluates "a + b" from the a and b variables. The achievement unlocks when the summed
		// parts reach 7.
		var achievementData = new[] {
			new AchievementEntityVars.VarData { varName = "keys", maxValue = 5 },
			new AchievementEntityVars.VarData { complexVar = sum, varSignals = new[] { "a", "b" }, maxValue = 5 } };
		var statData = new[] {
			new GameStatEntityVars.VarData { varName = "keys", maxValue = 5 },
			new GameStatEntityVars.VarData { complexVar = sum, varSignals = new[] { "a", "b" }, maxValue = 5 } };
		Entity ent = EntityScene.Make("Player", Vector3.zero, 0,
			go => EntityScene.Add<AchievementEntityVars>(go, "_result", hoarder, "_data", achievementData, "_targetVal", 7),
			go => EntityScene.Add<GameStatEntityVars>(go, "_stat", share, "_data", statData));

		using (var log = new LogCapture())
		{
			// keys = 9 is capped at 5 and a + b is still 0, giving a total of 5 < 7, so nothing
			// unlocks. "other" is not tracked and changes nothing.
			ent.SetStateVariable("keys", 9);
			ent.SetStateVariable("other", 50);
			Assert.False(log.Has("Hello we unlocked"));
			// b = 2 makes the total 5 + 2 = 7, which reaches the target. The later a = 1 raises it
			// to 8 without a second unlock.
			ent.SetStateVariable("b", 2);
			ent.SetStateVariable("a", 1);

			Assert.Single(log.Lines.FindAll(l => l == "Log: Hello we unlocked Hoarder"));
			// The stat's maximum is 5 + 5 = 10, so the totals 5, 7 and 8 are pushed as 50, 70 and
			// 80 percent and stored as 0.8.
			Assert.Equal(new[] { "50", "70", "80" }, Pushed(log, "Found" + run));
		}
		Assert.Equal(0.8f, Resources.Load<SaverOwner>("Saves/Main").GetSaver("/global/gamestats").LoadFloat("Found" + run));
	}

	[Fact]
	public void LeaderboardRecordsAreSetAndRecordsAnswerLater()
	{
		TestScene.Fresh();
		Statics.Clear(typeof(LeaderboardListener), "instance");
		var board = TestScene.Asset<LeaderboardId>("Weekly");
		using (var log = new LogCapture())
		{
			ILeaderboardListener listener = LeaderboardListener.Instance;
			Assert.True(listener.IsActive);
			listener.SendRecord(board, new LeaderboardListener.Record { data = 42 });
			Assert.True(log.Has("Set leaderboard record Weekly (LeaderboardId) => 42"));
		}

		int answers = 0;
		LeaderboardListener.RecordsResult got = null;
		// Asks for 5 records from index 0. The callback counts its calls and must report success.
		LeaderboardListener.Instance.GetRecords(board, 0, 5, (success, result) => { answers++; Assert.True(success); got = result; });
		var all = new LeaderboardListener.RecordsResult[1];
		// The result is written into an array element because the lambda assigns it from outside
		// the local scope.
		LeaderboardListener.Instance.GetRecords(board, 0, 50, (success, result) => all[0] = result);
		bool cancelledCalled = false;
		// This request is cancelled at once, so its callback must never run.
		LeaderboardListener.Instance.GetRecords(board, 0, 5, (success, result) => cancelledCalled = true).Cancel();

		Engine.Run(9f);
		// No answer may arrive within the first 9 seconds. By 11.5 seconds the first request must
		// have answered exactly once.
		Assert.Equal(0, answers);
		Engine.Run(1.5f);
		Engine.Run(1f);

		Assert.Equal(1, answers);
		// Five requested records give five entries and a total of 5. The 50-record request is
		// expected to hold 10 entries while reporting 50 available.
		Assert.Equal(5, got.data.Length);
		Assert.Equal(5, got.totalAvailable);
		Assert.All(got.data, r => Assert.InRange(r.data, 1, 9999));
		Assert.Equal(10, all[0].data.Length);
		Assert.Equal(50, all[0].totalAvailable);
		Assert.False(cancelledCalled);
	}

	[Fact]
	public void ARoomEventSendsTheSavedScoreToItsLeaderboardAndPushesItsStatButAFastReplaySendsNothing()
	{
		TestScene.Fresh();
		Statics.Clear(typeof(LeaderboardListener), "instance");
		Statics.Clear(typeof(GameStatListener), "instance");
		var board = TestScene.Asset<LeaderboardId>("Arena");
		string run = Guid.NewGuid().ToString("N");
		var cleared = TestScene.Asset<GameStatId>("Cleared" + run, "_mode", GameStatId.TypeMode.IncInt, "_isGlobal", false);
		SaverOwner saves = Resources.Load<SaverOwner>("Saves/Main");
		// The observer reads this saved score through the path "/local/arena/score": the saver
		// path followed by the key.
		saves.GetSaver("/local/arena").SaveInt("score", 1234);
		LevelRoom room = RoomScene.Room(RoomScene.Level(), "Room", Vector3.zero);
		GameObject go = RoomScene.Obj(room, "Goal", Vector3.zero);
		DummyAction action = go.AddComponent<DummyAction>();
		// The trigger fires the dummy action. The leaderboard observer and the stat observer both
		// watch that same action.
		DummyTrigger trigger = EntityScene.Add<DummyTrigger>(go, "_targets", new RoomAction[] { action });
		EntityScene.Add<LeaderboardEventObserver>(go, "_action", action, "_board", board, "_saver", saves, "_valuePath", "/local/arena/score");
		EntityScene.Add<GameStatRoomEventObserver>(go, "_action", action, "_stat", cleared, "_value", 1);
		go.SetActive(true);
		room.Activate();
		using (var log = new LogCapture())
		{
			trigger.Fire();
			// Leaving and re-entering the room replays it. The action stays fired, and the
			// leaderboard line and stat push must still each appear only once.
			room.Deactivate();
			room.DeactivateDone();
			room.Activate();
			Assert.True(action.HasFired);
			Assert.Single(log.Lines.FindAll(l => l == "Log: Set leaderboard record Arena (LeaderboardId) => 1234"));
			Assert.Equal(new[] { "1" }, Pushed(log, "Cleared" + run));
		}
	}

	[Fact]
	public void SaveWritesCopiesAndDeletesAreMirroredToTheCloudUplink()
	{
		string dir = TestScene.Fresh();
		// Clearing these statics and the PlatformInfo instance makes Initialize set up a new
		// Clouder.
		Statics.Clear(typeof(Clouder), "IsInited", "CurrentUplink", "savedInstance");
		Statics.Clear(typeof(PlatformInfo), "instance");
		PlatformInfo.Current.Initialize();
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<Clouder>());
		Assert.True(Clouder.IsReady);

		// Both paths sit in the fresh directory that TestScene.Fresh returns.
		string from = Path.Combine(dir, "file_1.id"), to = Path.Combine(dir, "file_2.id");
		DataIOBase io = DataFileIO.GetCurrentIO();
		using (var log = new LogCapture())
		{
			io.WriteRawFile(from, new byte[] { 1, 2, 3 });
			// A sibling file with the same name and a .png extension is written so that the copy
			// below can be checked to carry it along.
			io.WriteRawFile(Path.ChangeExtension(from, ".png"), new byte[] { 4 });
			io.CopySaver(from, to);
			io.DeleteFile(from);
			// The mirrored operations are queued, so the uplink is busy right after them.
			Assert.False(Clouder.IsReady);

			// Steps the engine until the uplink reports ready again.
			StepUntil(() => Clouder.IsReady);

			Assert.True(Clouder.IsReady);
			Assert.True(log.Has("pushed 3 to " + from));
			Assert.True(log.Has("pushed 1 to " + Path.ChangeExtension(from, ".png")));
			Assert.True(log.Has("copied " + from + " to " + to));
			// The copy also mirrors the .png sibling, renamed to the target's name.
			Assert.True(log.Has("copied " + Path.ChangeExtension(from, ".png") + " to " + Path.ChangeExtension(to, ".png")));
			Assert.True(log.Has("deleted " + from));
			Assert.False(log.Has("Error in Clouder job"));
		}
		// Locally the copy keeps the written bytes and the source is gone.
		Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(to));
		Assert.False(File.Exists(from));
	}

	/// <summary>
	/// JSON resources served by TestPlatform below. They give a module data asset whose init list
	/// names TextUpdating.TextHelper, a definition naming the module, and a prefab holding a
	/// TextHelper component.
	/// </summary>
	const string ModuleData = "{\"type\": \"ModuleRuntimeData\", \"fields\": {\"_inits\": [\"TextUpdating.TextHelper\"]}}";
	const string ModuleAsset = "{\"type\": \"ModuleDefinition\", \"fields\": {\"_moduleName\": \"TextUpdating\"}}";
	const string HelperPrefab = "{\"type\": \"GameObject\", \"components\": [{\"type\": \"TextUpdating.TextHelper\", \"fields\": {}}]}";

	[Fact]
	public void PlatformInitializeRunsModuleAndInitFunctionsOnce()
	{
		TestScene.Fresh();
		Statics.Clear(typeof(Clouder), "IsInited", "CurrentUplink", "savedInstance");
		// The platform config names the uplink class, one init function and one module definition
		// asset.
		using (new TestPlatform("{\"clouderClassName\": \"TestCloudUplink\", \"initFuncs\": [\"Clouder\"], \"modules\": [{\"asset\": \"Modules/Definition\"}]}",
			("Modules/Definition.json", ModuleAsset), ("Modules/TextUpdating/TextUpdating_data.json", ModuleData), ("Modules/TextUpdating/TextHelper.json", HelperPrefab)))
		using (var log = new LogCapture())
		{
			PlatformInfo platform = PlatformInfo.Current;
			Assert.Equal("TestCloudUplink", platform.ClouderClassName);
			// Initialize is called twice, but the helper's log line, the TextHelper object and the
			// Clouder must each exist only once.
			platform.Initialize();
			platform.Initialize();

			Assert.Single(log.Lines.FindAll(l => l == "Log: TextHelper object active, reload with F5"));
			Assert.Single(UnityEngine.Object.FindObjectsOfType<TextUpdating.TextHelper>());
			Assert.Single(UnityEngine.Object.FindObjectsOfType<Clouder>());
		}
	}

	/// <summary>
	/// A module config with meta values and an import list. It holds copy actions with bracketed
	/// path variables, a source-tree copy, an init registration, an if block on meta.name, and one
	/// action the loader is expected to reject as invalid.
	/// </summary>
	const string ModuleConfig = @"
meta: {
  name: TextUpdating;
  dir: { srcdir: src; datadir: data; };
};
import: {
  exec: [
    ""copy [meta.dir.datadir]/TextHelper.json [resdir]/TextHelper.json"",
    ""copysrc [meta.dir.srcdir] [tgtdir]/src"",
    ""addinit TextUpdating.TextHelper"",
    { mode: if; check: ""$meta.name == TextUpdating""; then: [ ""copy [meta.dir.datadir]/notes.txt [tgtdir]/notes.txt"" ]; else: [ ""copy [meta.dir.datadir]/notes.txt [tgtdir]/other.txt"" ]; },
    ""unpack everything"",
  ];
};
";

	[Fact]
	public void AModuleLoadsByCopyingItsFilesAndUnloadUndoesThem()
	{
		string dir = TestScene.Fresh();
		string module = Path.Combine(dir, "Modules", "TextUpdating");
		// Builds the module folder under dir/Modules/TextUpdating, with a nested src tree and a
		// data folder.
		Directory.CreateDirectory(Path.Combine(module, "src", "sub"));
		Directory.CreateDirectory(Path.Combine(module, "data"));
		File.WriteAllText(Path.Combine(module, "TextUpdating.txt"), ModuleConfig);
		File.WriteAllText(Path.Combine(module, "src", "Helper.cs"), "// helper");
		File.WriteAllText(Path.Combine(module, "src", "sub", "Util.cs"), "// util");
		File.WriteAllText(Path.Combine(module, "data", "TextHelper.json"), HelperPrefab);
		File.WriteAllText(Path.Combine(module, "data", "notes.txt"), "notes");
		var definition = TestScene.Asset<ModuleDefinition>("TextUpdating");
		// The destinations the test expects: [resdir] resolves under
		// Assets/Resources/Modules/TextUpdating and [tgtdir] under Assets/Modules/TextUpdating.
		string[] copies = { "Assets/Resources/Modules/TextUpdating/TextHelper.json", "Assets/Modules/TextUpdating/src/Helper.cs",
			"Assets/Modules/TextUpdating/src/sub/Util.cs", "Assets/Modules/TextUpdating/notes.txt" };

		// The module's copies use paths relative to the current directory, so it is switched to
		// the test folder. The finally restores it, because the current directory belongs to the
		// whole process.
		string cwd = Directory.GetCurrentDirectory();
		Directory.SetCurrentDirectory(dir);
		try
		{
			using (var log = new LogCapture())
			{
				Assert.False(definition.IsLoaded);
				definition.Load();

				Assert.True(definition.IsLoaded);
				Assert.All(copies, f => Assert.True(File.Exists(f), f));
				Assert.Equal("// util", File.ReadAllText("Assets/Modules/TextUpdating/src/sub/Util.cs"));
				// The if check is true, so only its then branch copies notes.txt.
				Assert.False(File.Exists("Assets/Modules/TextUpdating/other.txt"));
				Assert.True(log.Has("Error: TextUpdating Invalid action: unpack everything"));
				Assert.True(log.Has("Log: TextUpdating $meta.name == TextUpdating is true"));
			}

			definition.ClearCache();
			definition.Unload();

			Assert.False(definition.IsLoaded);
			// Unloading deletes every copied file and the copied src folder, but the module's own
			// source files stay.
			Assert.All(copies, f => Assert.False(File.Exists(f), f));
			Assert.False(Directory.Exists("Assets/Modules/TextUpdating/src"));
			Assert.True(File.Exists(Path.Combine(module, "src", "sub", "Util.cs")));
		}
		finally
		{
			Directory.SetCurrentDirectory(cwd);
		}
	}

	[Fact]
	public void PlatformClassNamesThatDoNotResolveCreateNothing()
	{
		TestScene.Fresh();
		using (var log = new LogCapture())
		{
			// An unknown class name yields null and a warning.
			Assert.Null(Utility.CallCreateMethod<AchievementListener.IAchievementSink>("NoSuchSink"));
			Assert.True(log.Has("Warning: Create error: No class NoSuchSink found"));
			// This class resolves but yields null for the achievement sink type. No warning is
			// asserted for it.
			Assert.Null(Utility.CallCreateMethod<AchievementListener.IAchievementSink>("TestLeaderboardImpl"));
			Assert.Null(Utility.CallCreateMethod<AchievementListener.IAchievementSink>("TestAchievementSink", "Make"));
			Assert.True(log.Has("Warning: Create error: No public static method Make found in TestAchievementSink"));
			// With no method name given, Init is looked for.
			Utility.CallInitMethod("StatsSystem");
			Assert.True(log.Has("Warning: Init error: No public static method Init found in StatsSystem"));
		}
		Statics.Clear(typeof(AchievementListener), "instance");
		// A sink name that does not resolve leaves the listener inactive. The instance is cleared
		// again afterwards so later tests do not get it.
		using (new TestPlatform("{\"achievementSinkName\": \"NoSuchSink\"}"))
			Assert.False(AchievementListener.Instance.IsActive);
		Statics.Clear(typeof(AchievementListener), "instance");
	}

	[Fact]
	public void TheVersionFormatsWithPaddedMinorAndRevision()
	{
		var version = TestScene.Asset<GameVersion>("Version", "_data", new GameVersion.Data { major = 2, minor = 7, rev = 31 });
		// The minor number is padded to two digits and the revision to four: 2, 7, 31 becomes
		// "2.07.0031".
		Assert.Equal("2.07.0031", version.GetVersion());
	}
}
