/*
 * Checks room hooks in a bare scene: a switch fired by hits, inhibitors that hold triggers back, a
 * one-way gate, and a checker that fires a trigger on overlap. The helpers build each object
 * inactive, attach its parts with their fields, and activate it last. Gated pairs a DummyTrigger
 * that has no targets with an inhibitor pointed at it, so a test only needs to read the trigger's
 * IsFired.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static EntityScene;
using static TestScene;

[Collection("engine")]
public class RoomHookTests
{
	/// <summary>An enemy prefab: an entity with one hit point, standing on the floor.</summary>
	static Entity Slime()
	{
		// The slime stays inactive as the spawner's template. Its single hit point lets the
		// inhibitor test kill a spawned copy with one Hit of 1.
		GameObject go = new GameObject("Slime");
		go.SetActive(false);
		go.layer = BCScene.BodyLayer;
		Entity ent = Add<Entity>(go, "_floorLayer", (LayerMask)(1 << BCScene.FloorLayer));
		TestScene.Set(ent, "_defaultMover", Add<Moveable>(go, "_moverName", "walk", "_speed", 2f));
		go.AddComponent<BC_Body>();
		Add<BC_ColliderSphere>(go, "_center", new Vector3(0, 0.5f, 0), "_radius", 0.4f, "_collidesWith", (LayerMask)(1 << BCScene.WallLayer));
		go.AddComponent<EntityHittable>();
		Add<Killable>(go, "_maxHp", 1f, "_hitPrio", 10);
		return ent;
	}

	/// <summary>A room object with the given component, placed in the room.</summary>
	static T InRoom<T>(LevelRoom room, string name, Vector3 pos, params object[] fields) where T : Component
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.transform.SetParent(room.transform, false);
		go.transform.position = pos;
		go.AddComponent<RoomObject>();
		T c = Add<T>(go, fields);
		go.SetActive(true);
		return c;
	}

	/// <summary>A trigger in the room held back by the given inhibitor, set up as a scene holds them.</summary>
	static DummyTrigger Gated<I>(LevelRoom room, string name, params object[] fields) where I : RoomTriggerInhibitor
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.transform.SetParent(room.transform, false);
		go.AddComponent<RoomObject>();
		DummyTrigger trigger = Add<DummyTrigger>(go, "_targets", new RoomAction[0]);
		// The inhibitor sits on the trigger's own object and is pointed at it before the object
		// wakes.
		TestScene.Set(Add<I>(go, fields), "_trigger", trigger);
		go.SetActive(true);
		return trigger;
	}

	static List<Entity> Living(string name)
	{
		var list = new List<Entity>();
		// StartsWith also matches spawned copies whose names extend the given one.
		foreach (Entity e in Object.FindObjectsOfType<Entity>()) if (e.name.StartsWith(name) && !e.InactiveOrDead) list.Add(e);
		return list;
	}

	[Fact]
	public void AHitSwitchFiresAfterItsHitPointsForItsAttacker()
	{
		TestScene.Fresh();
		LevelRoom room = Room();
		GameObject go = new GameObject("Switch");
		go.SetActive(false);
		go.layer = BCScene.BodyLayer;
		go.transform.SetParent(room.transform, false);
		go.transform.position = new Vector3(1, 0, 0);
		Add<BC_ColliderAABB>(go, "_center", new Vector3(0, 0.5f, 0), "_extents", new Vector3(0.3f, 0.5f, 0.3f), "_isStatic", true);
		go.AddComponent<RoomObject>();
		// With two hit points, one attack followed by 40 steps leaves the switch unfired. A second
		// attack fires it and records the hero as triggerer.
		HitTrigger hitSwitch = Add<HitTrigger>(go, "_targets", new RoomAction[0], "_hitPoints", 2f);
		go.SetActive(true);
		room.Activate();
		Entity hero = Make("Hero", Vector3.zero, 3, g => Attacker(g, 1));
		Steps(1);

		hero.Attack("attack", new EntityAction.ActionData { dir = Vector3.right });
		Steps(40);
		Assert.False(hitSwitch.IsFired);
		hero.Attack("attack", new EntityAction.ActionData { dir = Vector3.right });
		Steps(40);
		Assert.True(hitSwitch.IsFired);
		Assert.Same(hero, hitSwitch.Triggerer);
	}

	[Fact]
	public void InhibitorsHoldATriggerBackByFacingActionExpressionAndALivingSpawn()
	{
		TestScene.Fresh();
		LevelRoom room = Room();
		Entity hero = Make("Hero", Vector3.zero, 3, g => Jump(g, "jump", 1));
		hero.TurnTo(Vector3.right, 0);
		Steps(1);

		DummyTrigger facing = Gated<EntityDirInhibitor>(room, "Facing", "_dir", Vector3.forward, "_local", false);
		DummyTrigger jumping = Gated<EntityInActionInhibitor>(room, "Jumping", "_actionName", "jump", "_dataMatch", new EntityInActionInhibitor.DataMatch[0]);
		DummyTrigger rich = Gated<EntityExprInhibitor>(room, "Rich", "_data", TestScene.Asset<EntityExprInhibitorData>("Poor", "_inhibitIf", "coins < 3"));
		SpawnEntityEventObserver spawner = InRoom<SpawnEntityEventObserver>(room, "Spawner", new Vector3(3, 0, 0), "_entity", Slime());
		DummyTrigger next = Gated<EntitySpawnerInhibitor>(room, "Next", "_spawner", spawner);
		room.Activate();
		// Here every inhibitor holds. The hero faces +x rather than forward, is not in the jump
		// action, and has no coins variable set, so "coins < 3" holds.
		var all = new[] { facing, jumping, rich };
		// The inhibitors read the hero given here as triggerer. The later Fire calls do not set it
		// again.
		foreach (var t in all) { t.SetTriggerer(hero); t.Fire(); }
		Assert.All(all, t => Assert.False(t.IsFired));

		// Facing forward, having 3 coins and starting the jump lift all three holds.
		hero.TurnTo(Vector3.forward, 0);
		hero.SetStateVariable("coins", 3);
		hero.DoAction("jump", new EntityAction.ActionData { dir = Vector3.zero });
		foreach (var t in all) t.Fire();
		Assert.All(all, t => Assert.True(t.IsFired));

		// With nothing spawned yet, Next fires. It is then unfired so each later Fire tests the
		// spawn inhibitor afresh.
		next.Fire();
		Assert.True(next.IsFired);
		next.Unfire();
		spawner.FireOnFire(false);
		Entity spawned = Assert.Single(Living("Slime"));
		// While the spawned slime lives, Next stays unfired. The one-damage hit kills it, and Next
		// fires.
		next.Fire();
		Assert.False(next.IsFired);
		Hit(spawned, 1);
		next.Fire();
		Assert.True(next.IsFired);
	}

	[Fact]
	public void AOneWayBlockerLetsEntitiesPassAlongItsForwardOnly()
	{
		TestScene.Fresh();
		Room();
		GameObject gate = new GameObject("Gate");
		gate.SetActive(false);
		gate.layer = BCScene.WallLayer;
		gate.transform.position = new Vector3(0, 0.5f, 2);
		Add<BC_ColliderAABB>(gate, "_extents", new Vector3(2, 0.5f, 0.2f), "_mass", float.PositiveInfinity);
		Add<EntityMoveBlocker>(gate, "_checkLayer", (LayerMask)(1 << BCScene.BodyLayer), "_forward", Vector3.forward);
		gate.SetActive(true);
		Entity ent = Make("Walker", Vector3.zero, 0);
		Steps(1);

		// Walking along +z, the walker passes the gate at z 2 and reaches about z 4 after 60
		// steps. Walking back, it is held on the far side, between z 2.5 and 3.
		ent.SetMoveDirection(Vector3.forward, true);
		Steps(30);
		Assert.InRange(ent.WorldPosition.z, 1.8f, 2.2f);
		Steps(30);
		Assert.InRange(ent.WorldPosition.z, 3.8f, 4.2f);
		ent.SetMoveDirection(Vector3.back, true);
		Steps(40);
		Assert.InRange(ent.WorldPosition.z, 2.5f, 3f);
	}

	[Fact]
	public void AnOverlapCheckerFiresItsTriggerAsTheBodyIsAboutToReachItsLayer()
	{
		TestScene.Fresh();
		LevelRoom room = Room();
		// The line sits on layer 12, the layer the runner's checker watches, across its path at x
		// 3.
		BCScene.Box("Line", new Vector3(3, 0.5f, 0), new Vector3(0.2f, 0.5f, 2), 12);
		DummyTrigger crossed = InRoom<DummyTrigger>(room, "Crossed", Vector3.zero, "_targets", new RoomAction[0]);
		room.Activate();
		Entity ent = Make("Runner", Vector3.zero, 0, go => Add<EntityOverlapChecker>(go, "_target", crossed,
			"_center", new Vector3(0, 0.5f, 0), "_size", new Vector3(0.5f, 0.5f, 0.5f), "_layer", (LayerMask)(1 << 12)));
		Steps(1);

		// After 35 steps along +x the trigger is still unfired. Within 10 more it has fired.
		ent.SetMoveDirection(Vector3.right, true);
		Steps(35);
		Assert.False(crossed.IsFired);
		Steps(10);
		Assert.True(crossed.IsFired);
	}
}
