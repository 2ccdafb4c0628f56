/*
 * Checks the room observers that put entities and items into a room when a trigger fires. Switch
 * makes an inactive room object with a DummyTrigger that has no targets, lets the caller attach
 * observers that refer to that trigger, and then activates the object. The first test checks
 * spawned foes, a spawner inhibitor, a death trigger and the room's reset; the second checks a
 * spawned item and its pickup trigger.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static EntityScene;
using static RoomScene;
using static TestScene;

[Collection("engine")]
public class SpawnTests
{
	/// <summary>A room object whose trigger sets off the observer put on it.</summary>
	static DummyTrigger Switch(LevelRoom room, string name, System.Action<GameObject, RoomTrigger> observer)
	{
		GameObject go = Obj(room, name, Vector3.zero);
		DummyTrigger trigger = Add<DummyTrigger>(go, "_targets", new RoomAction[0]);
		// The observers are added while the object is still inactive, so their fields are all set
		// before it is switched on.
		observer(go, trigger);
		go.SetActive(true);
		return trigger;
	}

	static DummyAction Action(LevelRoom room)
	{
		GameObject go = Obj(room, "Action", Vector3.zero);
		DummyAction action = go.AddComponent<DummyAction>();
		go.SetActive(true);
		return action;
	}

	[Fact]
	public void TheRoomsDeathTriggerFiresOnceTheEntitiesItsSpawnersPutInHaveDiedTheSwitchWaitsForThemAndTheyGoWithTheRoom()
	{
		TestScene.Fresh();
		LevelRoom room = Room(Level(), "Room", Vector3.zero);
		Entity foe = Prefab("Foe", 1);
		SpawnEntityEventObserver spawner = null;
		DummyTrigger lever = Switch(room, "Lever", (go, t) =>
		{
			// Two foes spawn at radius 2 around the origin, at (0,0,2) and (0,0,-2).
			spawner = Add<SpawnEntityEventObserver>(go, "_trigger", t, "_entity", foe, "_count", 2, "_radius", 2f);
			Add<EntitySpawnerInhibitor>(go, "_trigger", t, "_spawner", spawner);
		});
		DummyAction door = Action(room);
		GameObject deaths = Obj(room, "Deaths", Vector3.zero);
		EntityDeathTrigger trigger = Add<EntityDeathTrigger>(deaths, "_targets", new RoomAction[] { door });
		deaths.SetActive(true);
		var spawned = new List<Entity>();
		spawner.OnSpawnedEntity += spawned.Add;
		Engine.Step();
		room.Activate();

		lever.Fire();
		Assert.Equal(2, spawned.Count);
		Fx.Near(new Vector3(0, 0, 2), spawned[0].WorldPosition);
		Fx.Near(new Vector3(0, 0, -2), spawned[1].WorldPosition);
		Assert.All(spawned, e => Assert.False(e.InactiveOrDead));
		// While the spawned foes live, the inhibitor keeps both the spawner and the lever from
		// firing again.
		Assert.False(spawner.CanSpawn);
		Assert.False(lever.CanFire);

		Hit(spawned[0], 5);
		Engine.Step();
		Assert.False(door.HasFired);
		// With one foe dead the door waits, and its hint targets list only the remaining foe's
		// effect transform.
		Assert.Equal(new List<Transform> { spawned[1].EffectTransform }, door.GetHintTargets());

		// The foes go with their room, which starts afresh on return.
		room.Deactivate();
		room.DeactivateDone();
		Steps(2);
		// After the room is deactivated and two frames pass, the foe still alive in it is counted
		// as inactive or dead.
		Assert.True(spawned[1].InactiveOrDead);
		room.Activate();
		lever.Fire();
		// Firing the lever in the reactivated room spawns a new pair, bringing the total to 4.
		Assert.Equal(4, spawned.Count);
		Hit(spawned[2], 5);
		Assert.False(door.HasFired);
		Hit(spawned[3], 5);
		// The door fires only once both foes of the new pair are dead.
		Assert.True(door.HasFired);
		Assert.True(trigger.IsFired);
		Assert.True(lever.CanFire);
		lever.Unfire();
		lever.Fire();
		// Once all foes are dead the lever can be reset and fired again, spawning a third pair for
		// a total of 6.
		Assert.Equal(6, spawned.Count);
	}

	[Fact]
	public void AnItemPutInByARoomEventFiresItsPickupTriggerWhenThePlayerTakesIt()
	{
		TestScene.Fresh();
		LevelRoom room = Room(Level(), "Room", Vector3.zero);
		Item key = EntityDropTests.ItemPrefab("Key", "keys", 1);
		SpawnItemEventObserver spawner = null;
		DummyTrigger chest = Switch(room, "Chest", (go, t) => spawner = Add<SpawnItemEventObserver>(go, "_trigger", t, "_item", key));
		// Moving the spawner to (2,0,0) is what places the spawned item there.
		spawner.transform.position = new Vector3(2, 0, 0);
		DummyAction gate = Action(room);
		GameObject pickup = Obj(room, "Pickup", Vector3.zero);
		PickupItemTrigger trigger = Add<PickupItemTrigger>(pickup, "_targets", new RoomAction[] { gate }, "_spawner", spawner);
		pickup.SetActive(true);
		Entity player = Make("Player", Vector3.zero, 3);
		Engine.Step();
		room.Activate();

		chest.Fire();
		// The prefab key is itself an Item in the scene, so the spawned copy is found by excluding
		// it.
		Item item = System.Array.Find(Object.FindObjectsOfType<Item>(), i => i != key);
		Assert.Equal(new Vector3(2, 0, 0), item.transform.position);
		Assert.Same(room.transform, item.transform.parent);
		Assert.False(trigger.IsFired);

		player.SetMoveDirection(Vector3.right, true);
		// Moving right for 40 frames carries the player from the origin to the item at x 2.
		for (int i = 0; i < 40; i++) Engine.Step();
		Assert.Equal(1, player.GetStateVariable("keys"));
		Assert.True(trigger.IsFired);
		Assert.True(gate.HasFired);
	}
}
