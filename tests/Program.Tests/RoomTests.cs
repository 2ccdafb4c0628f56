/*
 * Tests rooms end to end. One test loads the main scene as the game starts. The others build rooms
 * in code through RoomScene, where room objects are made asleep, given their parts and woken
 * before the room is activated. The tests check how actions gather their triggers and replay, how
 * a room shows, hides and resets its objects across Activate, Deactivate and DeactivateDone, and
 * how hits, pushes and item spawns behave inside an active room.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static EntityScene;
using static RoomScene;
using static TestScene;

[Collection("engine")]
public class RoomTests
{
	static GameObject Find(LevelRoom room, string name)
	{
		// Transform.Find looks among direct children by name. A missing child gives null, so the
		// gameObject access throws and fails the test there.
		return room.transform.Find(name).gameObject;
	}

	[Fact]
	public void InTheMainSceneThePlateOpensTheDoorAndTheRoomsSwitchAsThePlayerWalks()
	{
		Entity player = MainScene();
		LevelRoot root = Object.FindObjectOfType<LevelRoot>();
		List<LevelRoom> rooms = root.AllRooms();
		LevelRoom first = rooms.Find(r => r.RoomName == "Room1"), second = rooms.Find(r => r.RoomName == "Room2");
		GameObject plate = Find(first, "Plate"), door = Find(first, "Door");
		Assert.Same(first, root.CurrentRoom);
		Assert.True(first.IsActive);
		Assert.False(second.IsActive);
		Assert.True(plate.activeSelf);
		Assert.True(door.activeSelf);

		// Holding up for 60 steps brings the player onto the plate, which fires DoorAction and
		// hides the door.
		Press(KeyCode.UpArrow, 60);
		Assert.False(door.activeSelf);
		Assert.True(Find(first, "DoorAction").GetComponent<RoomAction>().HasFired);
		Steps(60); // the intro dialogue the plate plays, to its end
		for (int i = 0; i < 3; i++) TestScene.Press(KeyCode.Return);

		// After 120 more steps the player is past z 10 and Room2 is current. Room1 is inactive,
		// its plate hidden and its enemy gone.
		Press(KeyCode.UpArrow, 120);
		Assert.True(player.WorldPosition.z > 10f);
		Assert.Same(second, root.CurrentRoom);
		Assert.True(second.IsActive);
		Assert.False(first.IsActive);
		Assert.False(plate.activeSelf);
		Assert.Empty(Object.FindObjectsOfType<AIController>()); // the first room's enemy went with it

		// Walking back makes Room1 current again, with its plate and enemy shown, while the door,
		// whose action has fired, stays hidden.
		Press(KeyCode.DownArrow, 120);
		Assert.Same(first, root.CurrentRoom);
		Assert.True(plate.activeSelf);
		Assert.False(door.activeSelf);
		Assert.Single(Object.FindObjectsOfType<AIController>());
	}

	[Fact]
	public void AnActionFiresOnceAllItsTriggersHaveAndReplaysFastWhenItsRoomComesBack()
	{
		TestScene.Fresh();
		LevelRoom room = Room(Level(), "Room", Vector3.zero);
		// The door is not put in the room. The test later shows it again by hand to see the replay
		// hide it.
		GameObject door = new GameObject("Door");
		GameObject actionObj = Obj(room, "Action", Vector3.zero);
		DummyAction action = actionObj.AddComponent<DummyAction>();
		Add<DisableEventObserver>(actionObj, "_action", action, "_objectsToDisable", new[] { door });
		actionObj.SetActive(true);
		var triggers = new List<GenericTrigger>();
		foreach (string ev in new[] { "lever-a", "lever-b" })
		{
			GameObject go = Obj(room, ev, Vector3.zero);
			triggers.Add(Add<GenericTrigger>(go, "_targets", new RoomAction[] { action }, "_eventName", ev));
			go.SetActive(true);
		}
		var fires = new List<bool>();
		// Each firing records its fast flag: false for the real one, true for the replay when the
		// room returns.
		action.OnFire += (a, fast) => fires.Add(fast);
		Engine.Step();
		room.Activate();

		GenericGameEvents.Instance.SendEvent("lever-a");
		Assert.True(triggers[0].IsFired);
		Assert.False(action.HasFired);
		Assert.Equal(new List<RoomTrigger> { triggers[1] }, action.GetUnfiredTriggers());

		// Deactivating resets the one fired trigger, so lever-b alone after reactivation is not
		// enough. Both levers must fire within one activation.
		room.Deactivate();
		room.DeactivateDone();
		Assert.False(triggers[0].IsFired);
		room.Activate();
		GenericGameEvents.Instance.SendEvent("lever-b");
		Assert.False(action.HasFired);

		GenericGameEvents.Instance.SendEvent("lever-a");
		Assert.True(action.HasFired);
		Assert.Equal(new List<bool> { false }, fires);
		Assert.False(door.activeSelf);
		Assert.True(triggers[0].IsDisabled && triggers[1].IsDisabled);
		Assert.Null(action.GetHintTargets());

		room.Deactivate();
		room.DeactivateDone();
		// The door is shown by hand before reactivation. The fast replay hides it again and leaves
		// the lever-a trigger fired.
		door.SetActive(true);
		room.Activate();
		Assert.Equal(new List<bool> { false, true }, fires);
		Assert.False(door.activeSelf);
		Assert.True(triggers[0].IsFired);
	}

	[Fact]
	public void APrioTriggerFiresItsActionAtOnceAndAnUnfireBeforeTheLastTriggerHoldsItBack()
	{
		TestScene.Fresh();
		LevelRoom room = Room(Level(), "Room", Vector3.zero);
		GameObject a = Obj(room, "A", Vector3.zero), b = Obj(room, "B", Vector3.zero), p = Obj(room, "Triggers", Vector3.zero);
		DummyAction twoOf = a.AddComponent<DummyAction>(), direct = b.AddComponent<DummyAction>();
		DummyTrigger first = Add<DummyTrigger>(p, "_targets", new RoomAction[] { twoOf });
		DummyTrigger second = Add<DummyTrigger>(p, "_targets", new RoomAction[] { twoOf });
		DummyTrigger third = Add<DummyTrigger>(p, "_targets", new RoomAction[] { direct });
		DummyTrigger prio = Add<DummyTrigger>(p, "_targets", new RoomAction[] { direct }, "_prioTrigger", true);
		a.SetActive(true); b.SetActive(true); p.SetActive(true);
		room.Activate();

		// Unfiring first before second fires leaves twoOf waiting; first has to fire again for
		// both to count.
		first.Fire();
		first.Unfire();
		second.Fire();
		Assert.False(twoOf.HasFired);
		first.Fire();
		Assert.True(twoOf.HasFired);

		// The prio trigger fires direct at once even though third never fired, and third ends up
		// disabled.
		prio.Fire();
		Assert.True(direct.HasFired);
		Assert.True(third.IsDisabled);
	}

	[Fact]
	public void ARoomShowsItsObjectsOnActivationAndHidesThemInTwoPhasesRestoringPosesAndDroppingSpawnedOnes()
	{
		TestScene.Fresh();
		LevelRoot root = Level();
		LevelRoom room = Room(root, "Room", Vector3.zero), other = Room(root, "Other", new Vector3(20, 0, 0));
		GameObject box = Obj(room, "Box", new Vector3(2, 0, 2));
		box.AddComponent<RoomTransformResettable>();
		box.SetActive(true);
		GameObject switchObj = Obj(room, "Switch", Vector3.zero);
		DummyTrigger trigger = Add<DummyTrigger>(switchObj, "_targets", new RoomAction[0]);
		switchObj.SetActive(true);
		GameObject prefabObj = new GameObject("Spark");
		prefabObj.SetActive(false);
		RoomObject prefab = prefabObj.AddComponent<RoomObject>();
		// One step in, the box is hidden though no room is active. Each room spans 20 by 20 around
		// its position, so (5,0,-5) falls in Room, (15,0,0) falls in Other at x 20, and (0,0,40)
		// falls in neither.
		Engine.Step();
		Assert.False(box.activeSelf);
		Assert.Same(room, LevelRoom.GetRoomForPosition(new Vector3(5, 0, -5), null));
		Assert.Same(other, LevelRoom.GetRoomForPosition(new Vector3(15, 0, 0), room));
		Assert.Null(LevelRoom.GetRoomForPosition(new Vector3(0, 0, 40), null));

		room.Activate();
		Assert.True(box.activeSelf);
		Assert.True(trigger.enabled);
		box.transform.position = new Vector3(5, 0, 5);
		trigger.Fire();
		// The spark is parented to the active room and shown. After deactivation it stays hidden,
		// even when the room comes back.
		RoomObject spark = RoomObjectFactory.Instance.GetObject(prefab, new Vector3(1, 0, 1));
		Assert.Same(room.transform, spark.transform.parent);
		Assert.True(spark.gameObject.activeSelf);

		var seen = new List<string>();
		// This handler runs during Deactivate: it finds the trigger already reset while the box
		// still shows. The box and spark hide only at DeactivateDone.
		room.OnDeactivated += () => seen.Add("reset " + !trigger.IsFired + ", shown " + box.activeSelf);
		room.OnDeactivateDone += () => seen.Add("done");
		room.Deactivate();
		Assert.True(box.activeSelf);
		room.DeactivateDone();
		Assert.Equal(new List<string> { "reset True, shown True", "done" }, seen);
		Assert.False(box.activeSelf);
		Assert.False(spark.gameObject.activeSelf);

		room.Activate();
		// Reactivation puts the box back at (2,0,2), undoing the move to (5,0,5).
		Assert.Equal(new Vector3(2, 0, 2), box.transform.position);
		Assert.False(spark.gameObject.activeSelf);
	}

	[Fact]
	public void AHitOfAListedTypeDeactivatesAndAnImmuneOneIsRefused()
	{
		TestScene.Fresh();
		LevelRoom room = Room(Level(), "Room", Vector3.zero);
		DamageType fire = ScriptableObject.CreateInstance<DamageType>();
		GameObject crystal = Obj(room, "Crystal", Vector3.zero);
		GameObject whole = new GameObject("Whole"), broken = new GameObject("Broken");
		whole.transform.SetParent(crystal.transform, false);
		broken.transform.SetParent(crystal.transform, false);
		crystal.AddComponent<RoomHittable>();
		// The immune part refuses the fire-typed hit, so the crystal stays whole. An untyped hit
		// reaches the deactivate part, which swaps whole for broken.
		Add<RoomHitImmune>(crystal, "_immuneTypes", new[] { fire }, "_prio", 10);
		Add<RoomHitDeactivate>(crystal, "_deactivate", new[] { whole }, "_activate", new[] { broken });
		crystal.SetActive(true);
		room.Activate();
		Assert.True(whole.activeSelf);
		Assert.False(broken.activeSelf);

		crystal.GetComponent<Hittable>().DoHit(new HitData(Vector3.zero, Vector3.forward, null, Damage(1, fire)));
		Assert.True(whole.activeSelf);

		crystal.GetComponent<Hittable>().DoHit(new HitData(Vector3.zero, Vector3.forward, null, Damage(1)));
		Assert.False(whole.activeSelf);
		Assert.True(broken.activeSelf);
	}

	[Fact]
	public void APushedBlockMovesOneCellOverItsPushTimeOrSlidesUntilAWall()
	{
		TestScene.Fresh();
		LevelRoom room = Room(Level(), "Room", Vector3.zero);
		BCScene.Box("Wall", new Vector3(0, 1, 6), new Vector3(10, 1, 0.5f), BCScene.WallLayer);
		PushActionData data = TestScene.Asset<PushActionData>("Push", "_pushTime", 0.5f, "_slideTime", 0.25f,
			"_wallCheckLayer", (LayerMask)(1 << BCScene.WallLayer));
		var blocks = new List<Pushable>();
		foreach (bool slide in new[] { false, true })
		{
			GameObject go = Obj(room, slide ? "Slider" : "Block", new Vector3(slide ? 3 : 0, 0, 0));
			go.layer = BCScene.WallLayer;
			Add<BC_ColliderAABB>(go, "_center", new Vector3(0, 0.5f, 0), "_extents", new Vector3(0.5f, 0.5f, 0.5f));
			Add<RoomPushable>(go, "_pushData", data, "_keepSliding", slide);
			go.SetActive(true);
			blocks.Add(go.GetComponent<Pushable>());
		}
		room.Activate();
		Engine.Step();
		Component pusher = new GameObject("Pusher").transform;
		var push = new Pushable.PushData(Vector3.forward, 1f, Pushable.PushMode.Normal, pusher);
		Assert.True(blocks[0].CanBePushed(push));
		blocks[0].DoPush(push);
		blocks[1].DoPush(push);
		Assert.False(blocks[0].CanBePushed(push));

		// With a 0.5 push time, the plain block is about halfway after 15 steps. After 35 it sits
		// exactly one cell on, at z 1, and takes pushes again without sliding further. The slider
		// keeps moving until it rests at z 5, short of the wall at z 6.
		Steps(15);
		Assert.InRange(blocks[0].transform.position.z, 0.4f, 0.6f);
		Steps(20);
		Assert.Equal(new Vector3(0, 0, 1), blocks[0].transform.position);
		Assert.True(blocks[0].CanBePushed(push));
		Steps(60);
		Assert.Equal(new Vector3(0, 0, 1), blocks[0].transform.position);
		Assert.Equal(new Vector3(3, 0, 5), blocks[1].transform.position);
	}

	[Fact]
	public void ASpawnerMakesItemsAtItsIntervalUpToItsCount()
	{
		TestScene.Fresh();
		LevelRoom room = Room(Level(), "Room", Vector3.zero);
		GameObject prefabObj = new GameObject("Coin");
		prefabObj.SetActive(false);
		Item coin = prefabObj.AddComponent<Item>();
		GameObject go = Obj(room, "Spawner", new Vector3(2, 0, 2));
		// Single-value ranges fix each spawn: one coin every 0.5 seconds, exactly 1 unit from the
		// spawner at its height, at most two, none replaced.
		Add<RoomItemSpawner>(go, "_spawnRadius", new Range(1, 1), "_spawnHeight", new Range(0, 0), "_spawnTime", new Range(0.5f, 0.5f),
			"_maxCount", 2, "_item", coin, "_respawn", false);
		go.SetActive(true);
		room.Activate();
		// The template coin itself is left out of the count.
		System.Func<int> count = () => System.Array.FindAll(Object.FindObjectsOfType<Item>(), i => i != coin).Length;

		// No coin exists after 25 steps; the first appears by 35 and the second by 65. Sixty steps
		// later there are still two, the maximum.
		Steps(25);
		Assert.Equal(0, count());
		Steps(10);
		Assert.Equal(1, count());
		Item first = System.Array.Find(Object.FindObjectsOfType<Item>(), i => i != coin);
		Assert.Equal(1f, Vector3.Distance(first.transform.position, new Vector3(2, 0, 2)), 3);
		Steps(30);
		Assert.Equal(2, count());
		Steps(60);
		Assert.Equal(2, count());
	}
}
