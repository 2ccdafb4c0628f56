/*
 * Checks level-wide systems through their scene components: timers and cooldowns saved and
 * reloaded through a SaverOwner, a weather event, hints, respawn points, scene doors, map markers,
 * presence and achievements, prefab replacement and alteration, queued starts, and a minigame
 * round trip. Most room-driven cases use Wired, which builds an inactive object whose DummyTrigger
 * fires a DummyAction, lets observers be added beside it, then activates the object. Tests that
 * save keep the directory returned by the first Fresh and call Fresh again, so a new scene loads
 * what the old one wrote. Time is driven by Steps and Run at 60 frames per second.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using static EntityScene;
using static RoomScene;
using static TestScene;

[Collection("engine")]
public class LevelTests
{
	/// <summary>A saver whose files lie in dir, as the game's save asset names them.</summary>
	/// <summary>A room object whose trigger fires its action, with the parts given on the action's object.</summary>
	static DummyTrigger Wired(LevelRoom room, Vector3 pos, params System.Action<GameObject, RoomAction>[] parts)
	{
		// The object is created inactive and only activated after every part is added, so
		// observers wake with their fields already set.
		GameObject go = Obj(room, "Action", pos);
		DummyAction action = go.AddComponent<DummyAction>();
		DummyTrigger trigger = Add<DummyTrigger>(go, "_targets", new RoomAction[] { action });
		foreach (var part in parts) part(go, action);
		go.SetActive(true);
		return trigger;
	}

	[Fact]
	public void LevelTimeAdvancesWrapsDrivesTheLightTellsListenersAndIsSaved()
	{
		string dir = TestScene.Fresh();
		SaverOwner saver = Saver(dir);
		// The day starts at 22 and wraps at 24. The year is global and has no wrap time.
		var day = new LevelTime.TimerData { name = "day", currTime = 22f, wrapTime = 24f };
		var year = new LevelTime.TimerData { name = "year", currTime = 3f, global = true };
		LevelTime time = Part<LevelTime>("Time", "_timers", new[] { day, year }, "_saver", saver);
		// 60 hours per minute means one hour per second of play.
		Part<LevelTimeUpdater>("Clock", "_time", time, "_timer", "day", "_hoursPerMinute", 60f);
		Light light = new GameObject("Sun").AddComponent<Light>();
		var gradient = new Gradient { colorKeys = new[] { new GradientColorKey(Color.black, 0), new GradientColorKey(Color.white, 1) } };
		Part<LevelLightChanger>("Changer", "_levelTime", time, "_timer", "day", "_light", light, "_gradient", gradient, "_maxRotation", new Vector3(90, 0, 0));
		var heard = new List<float>();
		// The listener asks to hear when the day passes 22.5.
		time.AddEventListener("day", 22.5f, true, (t, value) => heard.Add(value));

		// One second takes the day from 22 to 23, crossing 22.5 once.
		Run(1f);
		Assert.Equal(23f, time.GetTime("day"), 1);
		Assert.Single(heard);
		// 1.5 more seconds reach 24.5, which wraps to 0.5.
		Run(1.5f);
		Assert.Equal(0.5f, time.GetTime("day"), 1);
		Steps(1);
		// The gradient runs black to white over the day, so at 0.5 of 24 hours red is 0.5 / 24.
		Assert.Equal(0.5f / 24f, light.color.r, 2);
		// 11.5 more seconds reach 12, half of the day: green is 0.5 and the x rotation reads 90.
		// The day has not reached 22.5 again, so the listener heard nothing more.
		Run(11.5f);
		Assert.Equal(0.5f, time.GetTimePercent("day"), 2);
		Assert.Equal(0.5f, light.color.g, 2);
		Assert.Equal(90f, light.transform.localRotation.eulerAngles.x, 1);
		Assert.Single(heard);

		saver.SaveAll(false);
		TestScene.Fresh();
		SaverOwner again = Saver(dir);
		// The reloaded timer has no start time of its own, so the 12 it reports comes from the
		// save.
		again.LoadAll(true);
		day = new LevelTime.TimerData { name = "day", wrapTime = 24f };
		LevelTime loaded = Part<LevelTime>("Time", "_timers", new[] { day }, "_saver", again);
		Assert.Equal(12f, loaded.GetTime("day"), 1);

		// A new world has no world time yet, but the global timers still load.
		File.Delete(Path.Combine(dir, "slot.id2"));
		TestScene.Fresh();
		again = Saver(dir);
		again.LoadAll(true);
		year = new LevelTime.TimerData { name = "year", global = true };
		loaded = Part<LevelTime>("Time", "_timers", new[] { year }, "_saver", again);
		Assert.Equal(3f, loaded.GetTime("year"));
	}

	static void Run(float seconds)
	{
		// Rounds to frames at 60 per second, so 0.9 s is 54 frames and 1.1 s is 66.
		Steps(Mathf.RoundToInt(seconds * 60));
	}

	/// <summary>
	/// The level's weather: a cooldown, a storm that tints the sun red over its two seconds and a
	/// night event that can only fire at night, started from a room; the motivator saved with the saver.
	/// </summary>
	static Light Weather(SaverOwner saver, out LevelRoom room, out LevelEvent storm)
	{
		// The day runs at one hour per minute from 5, so the night event, which needs 18 to 24,
		// cannot fire. When the 1 s cooldown runs out, only the storm can start.
		var day = new LevelTime.TimerData { name = "day", currTime = 5f, wrapTime = 24f };
		LevelTime time = Part<LevelTime>("Time", "_timers", new[] { day });
		Part<LevelTimeUpdater>("Clock", "_time", time, "_timer", "day", "_hoursPerMinute", 1f);
		Light light = new GameObject("Sun").AddComponent<Light>();
		var white = new Gradient { colorKeys = new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) } };
		Part<LevelLightChanger>("Changer", "_levelTime", time, "_timer", "day", "_light", light, "_gradient", white, "_changerTag", "sun");
		GameObject stormObj = new GameObject("Storm");
		storm = Add<LevelEvent>(stormObj, "_duration", new Range(2, 2));
		Add<LevelEventChangeLight>(stormObj, "_lightChangerTag", "sun", "_valueCurve", AnimationCurve.Linear(0, 0, 1, 1), "_color", Color.red);
		GameObject night = new GameObject("Night");
		LevelEvent nightEvent = night.AddComponent<LevelEvent>();
		Add<LevelEventCondLevelTime>(night, "_timer", "day", "_timeInterval", new Range(18, 24));
		var cooldown = new LevelCooldownTimer.Timer { name = "weather", time = new Range(1, 1) };
		LevelCooldownTimer timer = Part<LevelCooldownTimer>("Cooldowns", "_timers", new[] { cooldown }, "_saver", saver);
		Part<LevelEventMotivatorBinding>("Binding", "_saver", saver);
		room = Room(Level(), "Room", Vector3.zero);
		GameObject go = Obj(room, "Weather", Vector3.zero);
		Add<RoomLevelEventStarter>(go, "_timerOwner", timer, "_timer", "weather", "_events", new[] { storm, nightEvent });
		go.SetActive(true);
		return light;
	}

	[Fact]
	public void WhenTheCooldownRunsOutAnEventThatCanFireRunsAndIsSavedAndResumed()
	{
		string dir = TestScene.Fresh();
		SaverOwner saver = Saver(dir);
		Light sun = Weather(saver, out LevelRoom room, out LevelEvent storm);
		room.Activate();
		// 0.9 s is still inside the 1 s cooldown, so the light is untouched.
		Run(0.9f);
		Assert.Equal(Color.white, sun.color);
		// At 2 s the storm is 1 s into its 2 s. The linear curve gives 0.5 of the way to red, so
		// green falls to 0.5 and red stays 1.
		Run(1.1f);
		Assert.Equal(0.5f, sun.color.g, 1);
		Assert.Equal(1f, sun.color.r, 3);

		saver.SaveAll(false);
		// The saved storm records that it is 1 s in.
		Assert.Equal(1f, saver.WorldStorage.GetLocalSaver("events").GetLocalSaver("Storm").LoadFloat("time"), 1);
		// The storm ends at 3.2 s, the cooldown runs out 1 s later, and by 5 s a new storm is
		// halfway through.
		Run(1.2f);
		Assert.Equal(Color.white, sun.color);
		Run(1.8f);
		Assert.Equal(0.5f, sun.color.g, 1);

		TestScene.Fresh();
		SaverOwner again = Saver(dir);
		again.LoadAll(true);
		sun = Weather(again, out room, out storm);
		Steps(1);
		// After loading, the storm does not resume until the room activates.
		Assert.Equal(Color.white, sun.color);
		room.Activate();
		Steps(1);
		// Resumed halfway, the storm shows green at 0.5 and is over within 1.1 s.
		Assert.Equal(0.5f, sun.color.g, 1);
		Assert.Equal(2f, storm.StartTime);
		Run(1.1f);
		Assert.Equal(Color.white, sun.color);
	}

	[Fact]
	public void TheHighestHintIsCurrentAndAHintingHitSendsTheEffectToTheUnfiredTriggers()
	{
		TestScene.Fresh();
		var low = new HintSystem.HintData();
		var high = new HintSystem.HintData();
		Part<HintActivator>("Low", "_prio", 1, "_data", low);
		HintActivator bossHint = Part<HintActivator>("High", "_prio", 5, "_data", high);
		// The priority 5 hint wins. Deactivating it leaves the priority 1 hint current.
		Assert.Same(high, HintSystem.Instance.GetCurrentHint());
		bossHint.gameObject.SetActive(false);
		Assert.Same(low, HintSystem.Instance.GetCurrentHint());

		LevelRoom room = Room(Level(), "Room", Vector3.zero);
		DummyBaseEffect glow = Fx.Prefab<DummyBaseEffect>("Glow");
		HintEffectOwner hintPrefab = GuiWidgetTests.Prefab("{\"type\": \"GameObject\", \"name\": \"Hint\", \"components\": [{\"type\": \"HintEffectOwner\"}]}").GetComponent<HintEffectOwner>();
		TestScene.Set(hintPrefab, "_hintEffect", glow);
		GameObject actionObj = Obj(room, "Door", Vector3.zero);
		DummyAction action = actionObj.AddComponent<DummyAction>();
		actionObj.SetActive(true);
		var triggers = new List<DummyTrigger>();
		foreach (float x in new[] { -3f, 3f })
		{
			GameObject t = Obj(room, "Switch", new Vector3(x, 0, 0));
			triggers.Add(Add<DummyTrigger>(t, "_targets", new RoomAction[] { action }));
			t.SetActive(true);
		}
		GameObject stone = Obj(room, "Stone", new Vector3(0, 0, 5));
		Add<RoomActionHinter>(stone, "_action", action, "_prefab", hintPrefab, "_attackerName", "Player", "_damageType", Melee);
		stone.SetActive(true);
		room.Activate();
		// The left switch is fired, so only the right switch at x = 3 counts as unfired.
		triggers[0].Fire();

		Component player = new GameObject("Player").transform;
		// The hitter's object is named "Player", matching the hinter's attacker name.
		stone.GetComponent<Hittable>().DoHit(new HitData(stone.transform.position, Vector3.forward, player, Damage(1)));
		Run(0.6f);
		DummyBaseEffect shown = Assert.Single(System.Array.FindAll(Object.FindObjectsOfType<DummyBaseEffect>(), e => e != glow));
		// The single new glow sits on the unfired switch.
		Assert.Equal(new Vector3(3, 0, 0), shown.transform.position);

		Component other = new GameObject("Enemy").transform;
		// A hit from an object of another name adds no glow.
		stone.GetComponent<Hittable>().DoHit(new HitData(stone.transform.position, Vector3.forward, other, Damage(1)));
		Run(0.6f);
		Assert.Single(System.Array.FindAll(Object.FindObjectsOfType<DummyBaseEffect>(), e => e != glow));
	}

	[Fact]
	public void TheRespawnPointFollowsTheLastChangeAndAnInhibitHoldsTheRespawnBack()
	{
		TestScene.Fresh();
		LevelRoom room = Room(Level(), "Room", Vector3.zero);
		Entity player = Player(Vector3.zero);
		PlayerRespawner respawner = Part<PlayerRespawner>("Respawner");
		respawner.transform.position = new Vector3(-4, 0, 0);
		DummyTrigger checkpoint = Wired(room, new Vector3(4, 0, 4), (go, a) => Add<ChangeRespawnerEventObserver>(go, "_action", a));
		GameObject inhibitObj = Obj(room, "Ledge", Vector3.zero);
		DummyTrigger ledge = Add<DummyTrigger>(inhibitObj, "_targets", new RoomAction[0]);
		Add<InhibitRespawnEventObserver>(inhibitObj, "_trigger", ledge);
		inhibitObj.SetActive(true);
		Steps(2);

		player.MovePosition(new Vector3(2, 0, -2));
		// The first respawn uses the respawner's own position.
		PlayerRespawner.GetActiveInstance().ForceRespawn();
		Assert.Equal(new Vector3(-4, 0, 0), player.WorldPosition);

		checkpoint.Fire();
		ledge.Fire();
		// While the ledge is fired, the player stays where the last respawn left it instead of
		// moving to the checkpoint.
		respawner.ForceRespawn();
		Assert.Equal(new Vector3(-4, 0, 0), player.WorldPosition);
		ledge.Unfire();
		respawner.ForceRespawn();
		// Once the ledge is unfired, the respawn uses the checkpoint's position.
		Assert.Equal(new Vector3(4, 0, 4), player.WorldPosition);
	}

	[Fact]
	public void ASceneDoorFadesLoadsTheSceneAndPutsThePlayerAtTheNamedDoorOrPosition()
	{
		string dir = TestScene.Fresh();
		// Loading "Cave" builds a door named East at (4, 0, -3) facing +x.
		Engine.SceneLoader = name => { if (name == "Cave") DoorScene("Hall", "East", new Vector3(4, 0, -3), Vector3.right); };
		GameObject fader = (GameObject)Object.Instantiate(Resources.Load<GameObject>("Overlays/ScreenFader"));
		fader.name = "ScreenFader";
		Object.DontDestroyOnLoad(fader);
		FadeEffectData fade = TestScene.Asset<FadeEffectData>("Fade", "_faderName", "ScreenFader", "_fadeOutTime", 0.25f);
		SaverOwner saver = Saver(dir);
		saver.GetSaver("/local/player").SaveInt("keys", 2);
		Steps(1);

		// The saver writes the slot file as soon as the load starts.
		SceneDoor.StartLoad("Cave", "East", fade, saver);
		Assert.True(File.Exists(Path.Combine(dir, "slot.id2")));
		// The 0.25 s fade out is 15 frames, so the scene has not switched after 5 steps but has
		// after 20.
		Steps(5);
		Assert.NotEqual("Cave", Application.loadedLevelName);
		Steps(15);
		Assert.Equal("Cave", Application.loadedLevelName);
		Entity player = Object.FindObjectOfType<PlayerSpawner>().Player;
		Assert.Equal(new Vector3(4, 0, -3), player.WorldPosition);
		Assert.Equal(1f, player.ForwardVector.x, 3);

		// With no door name, no fade and no saver, the given position places the player.
		SceneDoor.StartLoad("Cave", "", null, null, new Vector3(-2, 0, 1));
		Steps(3);
		player = Object.FindObjectOfType<PlayerSpawner>().Player;
		Assert.Equal(new Vector3(-2, 0, 1), player.WorldPosition);
	}

	[Fact]
	public void MapMarkersAreListedWithTheirIconAndRoomAndAnObserverSavesTheMarkerAndSwitchesTheIcon()
	{
		string dir = TestScene.Fresh();
		SaverOwner saver = Saver(dir);
		LevelRoom room = Room(Level(), "Room", Vector3.zero);
		Texture2D closed = new Texture2D(1, 1), open = new Texture2D(1, 1);
		MapIconData icons = TestScene.Asset<MapIconData>("ChestIcon", "_icon", closed,
			"_altIcons", new[] { new MapMarkerPoint.AltIcon { name = "open", icon = open, animator = "spin" } });
		GameObject chest = Obj(room, "Chest", new Vector3(2, 0, 2));
		ActiveMapObject marker = Add<ActiveMapObject>(chest, "_sharedData", icons);
		chest.SetActive(true);
		DummyTrigger trigger = Wired(room, Vector3.zero,
			(go, a) => Add<ChangeMapIconObserver>(go, "_action", a, "_mapObject", marker, "_altIcon", "open"),
			(go, a) => Add<ActivateMapMarkerEventObserver>(go, "_action", a, "_saver", saver, "_markerVar", "chest1", "_markerName", "chest", "_altIcon", "open"));
		// The marker lists itself with its room and its base icon once the room is active.
		room.Activate();

		ActiveMapObject listed = Assert.Single(ActiveMapObject.GetAll());
		Assert.Same(room, listed.CurrentRoom);
		Assert.Same(closed, listed.Icon);

		trigger.Fire();
		// The saved value is the marker name and alternate icon name, joined by a dot.
		Assert.Equal("chest.open", saver.GetSaver("/local/markers").LoadData("chest1"));
		Assert.Same(open, marker.Icon);
		Assert.Equal("spin", marker.AnimatorName);
	}

	[Fact]
	public void TheHighestPresenceReachesThePlatformSinkAndRoomObserversUnlockAndSend()
	{
		TestScene.Fresh();
		// The listener singletons are cleared so this test's activators reach fresh instances.
		Statics.Clear(typeof(PresenceListener), "instance");
		Statics.Clear(typeof(AchievementListener), "instance");
		PresenceId forest = TestScene.Asset<PresenceId>("Forest"), boss = TestScene.Asset<PresenceId>("BossFight");
		AchievementId door = TestScene.Asset<AchievementId>("FirstDoor");
		using (var log = new LogCapture())
		{
			Part<PresenceActivator>("Area", "_tag", forest, "_prio", 1);
			PresenceActivator fight = Part<PresenceActivator>("Arena", "_tag", boss, "_prio", 5);
			Steps(1);
			// The higher priority (5) tag is current. Deactivating it falls back to Forest.
			Assert.True(log.Has("Current presence tag: BossFight -> BossFight"));
			fight.gameObject.SetActive(false);
			Steps(1);
			Assert.True(log.Has("Current presence tag: Forest -> Forest"));

			LevelRoom room = Room(Level(), "Room", Vector3.zero);
			DummyTrigger trigger = Wired(room, Vector3.zero, (go, a) => Add<AchievementRoomEventObserver>(go, "_action", a, "_result", door));
			room.Activate();
			// The unlock is only logged once the trigger fires.
			Assert.False(log.Has("Hello we unlocked FirstDoor"));
			trigger.Fire();
			Assert.True(log.Has("Hello we unlocked FirstDoor"));
		}
	}

	[Fact]
	public void APlaceholderIsSwappedForItsPrefabAndQueuedStartsRunOverFrames()
	{
		TestScene.Fresh();
		GameObject prefab = new GameObject("Torch");
		prefab.SetActive(false);
		prefab.transform.localPosition = new Vector3(0, 1, 0);
		prefab.transform.localScale = new Vector3(2, 2, 2);
		GameObject holder = new GameObject("Hall");
		GameObject place = new GameObject("TorchSpot");
		place.SetActive(false);
		place.transform.SetParent(holder.transform, false);
		place.transform.localPosition = new Vector3(3, 0, 0);
		Add<PrefabReplacer>(place, "_prefab", prefab);
		place.SetActive(true);
		// The replacement is added as the holder's last child under the placeholder's name.
		Transform swapped = holder.transform.GetChild(holder.transform.childCount - 1);
		Assert.Equal("TorchSpot", swapped.name);
		Assert.NotSame(place.transform, swapped);
		// Its local position adds the prefab's offset to the placeholder's: (3, 0, 0) + (0, 1, 0).
		// Its scale comes from the prefab.
		Assert.Equal(new Vector3(3, 1, 0), swapped.localPosition);
		Assert.Equal(new Vector3(2, 2, 2), swapped.localScale);
		Steps(1);
		// The placeholder is destroyed after a frame, which Unity's overloaded == reports as equal
		// to null.
		Assert.True(place == null);

		var ran = new List<int>();
		for (int i = 0; i < 3; i++) { int n = i; LevelStarterUpper.Instance.Add(() => ran.Add(n)); }
		using (var log = new LogCapture())
		{
			Steps(2);
			// The three queued starts ran in the order added, all within one frame.
			Assert.Equal(new List<int> { 0, 1, 2 }, ran);
			Assert.True(log.Has("Inited 3 objects in 1 frames"));
		}
	}

	[Fact]
	public void AnAlterLinkSetsTheNamedPropertyOnTheNamedObject()
	{
		TestScene.Fresh();
		GameObject lamp = new GameObject("Lamp");
		var tags = new List<SmallLightTag>();
		foreach (string name in new[] { "Glow", "Spark" })
		{
			GameObject part = new GameObject(name);
			part.transform.SetParent(lamp.transform, false);
			tags.Add(part.AddComponent<SmallLightTag>());
			Add<PrefabAlterLink>(part, "_target", tags[tags.Count - 1]);
		}
		GameObject holder = new GameObject("CaveLamp");
		// The path names the child Glow and its _tag field. Spark is untouched and keeps its tag,
		// which the assertion shows is main.
		PrefabAlterData data = Add<PrefabAlterData>(holder, "_stringData", new[] { new PrefabAlterData.StringData("Glow/_tag", "cave") });
		Add<PrefabAlter>(holder, "_currInst", lamp, "_data", data).UpdateInstData();
		Assert.Same(tags[0], SmallLightTag.GetTopTag("cave"));
		Assert.Same(tags[1], SmallLightTag.GetTopTag("main"));
	}

	[Fact]
	public void AMinigameSavesLoadsThroughTheLoaderSceneAndReturnsToWhereItStarted()
	{
		string dir = TestScene.Fresh();
		SaverOwner saver = Saver(dir);
		var loaded = new List<string>();
		MinigameData game = TestScene.Asset<MinigameData>("Fishing", "_mainData", TestScene.Asset<MinigameControllerData>("Minigames"), "_startScene", "Pond");
		Engine.SceneLoader = name =>
		{
			loaded.Add(name);
			if (name == "Town")
			{
				LevelRoom room = Room(Level(), "Square", Vector3.zero);
				Player(Vector3.zero);
				// The booth trigger sits at (3, 0, 2), which is where the player returns when the
				// minigame ends.
				Wired(room, new Vector3(3, 0, 2), (go, a) => Add<StartMinigameEventObserver>(go, "_action", a, "_game", game, "_saver", saver)).name = "Booth";
			}
			else if (name == "minigame_loader")
			{
				GameObject go = new GameObject("Loader");
				go.SetActive(false);
				Add<MinigameLoader>(go, "_anim", go.AddComponent<Animation>());
				go.SetActive(true);
			}
		};
		Application.LoadLevel("Town");
		Steps(2);
		Object.FindObjectOfType<DummyTrigger>().Fire();
		// Firing saves the slot file before the loads start.
		Assert.True(File.Exists(Path.Combine(dir, "slot.id2")));
		Steps(4);
		// The loader scene is entered before the minigame's start scene, Pond.
		Assert.Equal(new List<string> { "Town", "minigame_loader", "Pond" }, loaded);

		MinigameController.EndCurrentGame();
		Steps(3);
		// Ending the game reloads Town and puts the player back at the booth.
		Assert.Equal("Town", loaded[3]);
		Assert.Equal(new Vector3(3, 0, 2), Object.FindObjectOfType<PlayerSpawner>().Player.WorldPosition);
	}
}
