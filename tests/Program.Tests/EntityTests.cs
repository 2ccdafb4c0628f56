/*
 * Drives entities through scenes step by step and checks what each system visibly does: keyboard
 * control of the spawned player, stacked movers, attacks that hit once at a set moment, action
 * priority and name-based prevention, jump arcs, charged actions, ordered hit listeners and timed
 * deaths. Each test starts with TestScene.Fresh and builds its entities with Make and the
 * component helpers from the statically imported scene classes. It then advances time with Steps
 * or Press and asserts positions, health, the current action and the playing animation. Motion
 * gathered over many steps is checked against ranges.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static EntityScene;
using static TestScene;

/// <summary>
/// Classes in the engine collection share its state, so xUnit runs them one at a time rather than
/// in parallel.
/// </summary>
[Collection("engine")]
public class EntityTests
{
	[Fact]
	public void ThePlayerSpawnsInTheMainSceneAndIsDrivenByTheKeyboard()
	{
		TestScene.Fresh();
		// Set before the first LoadLevel call so that call goes through Scenes.Load.
		Engine.SceneLoader = Scenes.Load;
		Entity spawned = null; GameObject cam = null; PlayerController cont = null;
		// Registered before any level loads, so it is in place when the spawner reports the
		// player, its camera object and its controller; the three locals stay null if no spawn
		// happens, which the first assert catches.
		PlayerSpawner.RegisterSpawnListener((p, c, pc) => { spawned = p; cam = c; cont = pc; });
		Application.LoadLevel(Scenes.Title);
		Steps(2);
		// Return is pressed two steps after the title loads, and one step later the listener must
		// have run.
		Press(KeyCode.Return);
		Steps(1);

		Assert.NotNull(spawned);
		// The camera object must hold a Camera below it, and the controller must drive the entity
		// it came with.
		Assert.NotNull(cam.GetComponentInChildren<Camera>());
		Assert.True(cont.HasEntity(spawned));
		// Right with a count of 30 carries the player about 2 units along x, as 30 steps of
		// walking do in the mover test, level with the floor and facing +x; idle is expected
		// afterwards, not walk.
		Press(KeyCode.RightArrow, 30);
		Assert.InRange(spawned.WorldPosition.x, 1.8f, 2.2f);
		Assert.Equal(0f, spawned.WorldPosition.y, 3);
		Assert.Equal(1f, spawned.ForwardVector.x, 3);
		Assert.Equal("idle", Playing(spawned));

		// X starts the attack and its animation at once; 30 steps later the action has ended and
		// none is current.
		Press(KeyCode.X);
		Assert.Equal("attack", spawned.CurrentAction.ActionName);
		Assert.Equal("attack", Playing(spawned));
		Steps(30);
		Assert.Null(spawned.CurrentAction);
	}

	[Fact]
	public void AMoverGivesTheSpeedOnTheFloorAndPoppingRestoresTheOneBefore()
	{
		TestScene.Fresh();
		Room();
		// The walker starts 0.3 above the origin and holds a second mover named run at speed 8;
		// the y check below expects it down at 0 on the floor.
		Entity ent = Make("Walker", new Vector3(0, 0.3f, 0), 0,
			go => Add<Moveable>(go, "_moverName", "run", "_speed", 8f), go => Animated(go, "idle", "walk", "attack"));
		// Under the default mover, 30 steps cover about 2 units.
		ent.SetMoveDirection(new Vector3(1, 0, 0), true);
		Steps(30);
		Assert.InRange(ent.WorldPosition.x, 1.8f, 2.2f);
		Assert.Equal(0f, ent.WorldPosition.y, 3);
		Assert.Equal(1f, ent.ForwardVector.x, 3);

		// Pushing run makes it the active mover: the next 30 steps cover about 4 units, twice the
		// default, ending near 6.
		Moveable run = ent.PushMover("run");
		Steps(30);
		Assert.InRange(ent.WorldPosition.x, 5.8f, 6.2f);
		// Popping run restores the default mover, so 30 steps add about 2 again, ending near 8; a
		// name with no mover gives null.
		ent.PopMover(run);
		Steps(30);
		Assert.InRange(ent.WorldPosition.x, 7.8f, 8.2f);
		Assert.Null(ent.PushMover("fly"));

		// An animation played once the walk stops stays.
		ent.StopMoving();
		ent.PlayAnimation("attack");
		Steps(10);
		// x stays near 8 because the movement has stopped.
		Assert.InRange(ent.WorldPosition.x, 7.8f, 8.2f);
		Assert.Equal("attack", Playing(ent));
	}

	[Fact]
	public void AnAttackTurnsPlaysItsAnimationHitsOnceAtItsTimeAndEnds()
	{
		TestScene.Fresh();
		Room();
		// The hero stands at the origin with the foe one unit to its right; the foe reacts to hits
		// with knockback 6.
		Entity hero = Make("Hero", Vector3.zero, 3, go => Attacker(go, 1), go => Animated(go, "idle", "walk", "attack"));
		Entity foe = Make("Foe", new Vector3(1, 0, 0), 3, go => Add<EntityHitResultable>(go, "_setMode", EntityHitResultable.Mode.HitKnockback, "_knockback", 6f, "_hitPrio", 20));
		Steps(1);

		// Attack turns the hero to the given direction and starts the attack animation at once.
		Assert.True(hero.Attack("attack", new EntityAction.ActionData { dir = Vector3.right }));
		Assert.Equal(1f, hero.ForwardVector.x, 3);
		Assert.Equal("attack", Playing(hero));
		// The hit is timed: after 3 steps the foe still has all 3 hp, and after 8 it has lost
		// exactly 1 and been pushed past x 1.05; 20 more steps neither hit it again nor leave the
		// attack running.
		Steps(3);
		Assert.Equal(3f, foe.GetEntityComponent<Killable>().CurrentHp);
		Steps(5);
		Assert.Equal(2f, foe.GetEntityComponent<Killable>().CurrentHp);
		Assert.True(foe.WorldPosition.x > 1.05f, "knocked back");
		Steps(20);
		Assert.Equal(2f, foe.GetEntityComponent<Killable>().CurrentHp);
		Assert.Null(hero.CurrentAction);
		Assert.Equal("idle", Playing(hero));
	}

	/// <summary>
	/// Refuses by name only the action called low and lets every other name through.
	/// </summary>
	class Preventer : EntityDataModifier.IActionPrevent
	{
		public bool CheckPrevent(string actionName) { return actionName == "low"; }
	}

	[Fact]
	public void AHigherPriorityActionReplacesTheRunningOneALowerIsRefusedAndModsPreventByName()
	{
		TestScene.Fresh();
		// Two actions on one entity: low set up with 1 and high with 5.
		Entity ent = Make("Actor", Vector3.zero, 0, go => Jump(go, "low", 1), go => Jump(go, "high", 5));
		var stops = new List<string>();
		// Records each stop of low, to show that replacing it raises OnStopped once.
		ent.GetAction("low").OnStopped += (e, a) => stops.Add(a.ActionName);

		bool lowCancelled = false;
		// onStopped receives true here because high replaces low before low can finish.
		Assert.True(ent.DoAction("low", new EntityAction.ActionData { dir = Vector3.forward, onStopped = c => lowCancelled = c }));
		Assert.True(ent.DoAction("high", new EntityAction.ActionData { dir = Vector3.forward }));
		Assert.True(lowCancelled);
		Assert.Equal(new[] { "low" }, stops);
		// While high runs, low is refused as lower and high is refused as already running, so the
		// current action stays high.
		Assert.False(ent.DoAction("low", new EntityAction.ActionData()));
		Assert.False(ent.DoAction("high", new EntityAction.ActionData()));
		Assert.Equal("high", ent.CurrentAction.ActionName);

		// Cancelling an action that is not current changes nothing; cancelling the current one
		// clears it.
		ent.CancelAction(ent.GetAction("low"));
		Assert.Equal("high", ent.CurrentAction.ActionName);
		ent.CancelAction(ent.CurrentAction);
		Assert.Null(ent.CurrentAction);

		// With the modifier registered, low is refused by name even with nothing running, high
		// still starts, and an unknown name is refused.
		ent.LocalMods.RegisterModifier(new Preventer());
		Assert.False(ent.DoAction("low", new EntityAction.ActionData()));
		Assert.True(ent.DoAction("high", new EntityAction.ActionData()));
		Assert.False(ent.DoAction("missing", new EntityAction.ActionData()));
	}

	[Fact]
	public void AJumpFollowsItsArcOffTheFloorToItsTarget()
	{
		TestScene.Fresh();
		Room();
		Entity ent = Make("Jumper", Vector3.zero, 0, go => Jump(go, "jump", 1));
		Steps(1);
		ent.DoAction("jump", new EntityAction.ActionData { dir = new Vector3(0, 0, 3) });
		// After 15 steps the jumper is near the top of its arc, about 2 up, and about halfway to
		// its z target of 3.
		Steps(15);
		Assert.InRange(ent.WorldPosition.y, 1.8f, 2.1f);
		Assert.InRange(ent.WorldPosition.z, 1.3f, 1.7f);
		// 20 more steps finish the jump: it lands exactly at z 3, back at height 0 on the floor,
		// with no action left.
		Steps(20);
		Assert.Null(ent.CurrentAction);
		Assert.Equal(3f, ent.WorldPosition.z, 2);
		Assert.Equal(0f, ent.WorldPosition.y, 2);
		Assert.True(ent.IsOnFloor);
	}

	[Fact]
	public void AChargeReleasedEarlySkipsItsResultAndAFullChargeFiresIt()
	{
		TestScene.Fresh();
		// The charge leads into the jump action on the same object once its 0.5 charge time is
		// full.
		Entity ent = Make("Charger", Vector3.zero, 0, go => Jump(go, "leap", 1),
			go => Add<ChargeAction>(go, "_actionName", "charge", "_priority", 1, "_chargeTime", 0.5f, "_resultAction", go.GetComponent<JumpAction>()));
		ent.DoAction("charge", new EntityAction.ActionData { dir = new Vector3(2, 0, 0) });
		// 12 steps fall short of the charge time, so releasing ends the charge without the jump
		// and x stays 0.
		Steps(12);
		ent.CurrentAction.Release();
		Steps(2);
		Assert.Null(ent.CurrentAction);
		Assert.Equal(0f, ent.WorldPosition.x, 3);

		ent.DoAction("charge", new EntityAction.ActionData { dir = new Vector3(2, 0, 0) });
		// Held for 70 steps, the charge completes on its own and the jump carries the entity to x
		// 2.
		Steps(70);
		Assert.Null(ent.CurrentAction);
		Assert.Equal(2f, ent.WorldPosition.x, 2);
	}

	/// <summary>
	/// A hit listener with priority 50: returning false while up is set stops the hit, which shows
	/// as Ignored with no hp lost.
	/// </summary>
	class Shield : HittableObjectData.IHitListener
	{
		public int Priority { get { return 50; } }
		public bool up;
		public bool HandleHit(ref HitData data, ref HitResult inResult) { return !up; }
	}

	[Fact]
	public void HitsTakeHpInPriorityOrderAHigherListenerMayStopTheRestAndDeathComesOnce()
	{
		TestScene.Fresh();
		// The target has 2 hp at (1, 0, 2), the position its die event reports later.
		Entity ent = Make("Target", new Vector3(1, 0, 2), 2);
		Killable killable = ent.GetEntityComponent<Killable>();
		var shield = new Shield();
		ent.GetEntityComponent<EntityHittable>().RegisterListener(shield);
		var damaged = new List<HitData>();
		var deaths = new List<Entity>();
		var tags = new List<string>();
		ent.LocalEvents.DamageListener += (e, h) => damaged.Add(h);
		ent.LocalEvents.DeathListener += e => deaths.Add(e);
		ent.LocalEvents.DetailedDeathListener += (e, d) => tags.Add(d.deathTag);
		var diedAt = new List<Vector3>();
		// Die events pushed here receive the death position, but only after the next step.
		killable.PushDieEvent(p => diedAt.Add(p));

		shield.up = true;
		// Hp trace: the ignored hit leaves 2, a hit of 1 leaves 1, 1.5 more kills, and a further
		// hit on the dead target reports no second death.
		Assert.Equal(HitResult.ResultMode.Ignored, Hit(ent, 1).result);
		Assert.Equal(2f, killable.CurrentHp);
		shield.up = false;
		HitResult first = Hit(ent, 1);
		Assert.Equal(HitResult.ResultMode.Normal, first.result);
		Assert.False(first.died);
		Assert.Equal(1f, killable.CurrentHp);
		Assert.True(Hit(ent, 1.5f).died);
		Assert.False(Hit(ent, 1).died);
		// The damage listener fires for all four Hit calls, including the ignored one and the one
		// after death, while each death listener fires exactly once.
		Assert.Equal(4, damaged.Count);
		Assert.Equal(new[] { ent }, deaths);
		Assert.Single(tags);
		Assert.True(ent.InactiveOrDead);
		// A dead entity refuses any action, even with null data.
		Assert.False(ent.DoAction("anything", null));
		// The die event and the deactivation wait for this step.
		Steps(1);
		Assert.Equal(new[] { new Vector3(1, 0, 2) }, diedAt);
		Assert.False(ent.gameObject.activeSelf);

		// Activate brings the entity back at its full 2 hp.
		ent.Activate();
		Assert.Equal(2f, killable.CurrentHp);
		Assert.False(ent.InactiveOrDead);
	}

	[Fact]
	public void ADeathWithATimePlaysItsAnimationAndGoesAfterTheTime()
	{
		TestScene.Fresh();
		var death = new KillableOverrideData.DeathData { deathAnim = "die", deathTime = 0.5f, deathTag = "slain" };
		// A Killable with 1 hp and death data that names a die animation, a 0.5 death time and a
		// tag.
		Entity ent = Make("Slow", Vector3.zero, 0, go => Animated(go, "idle", "die"), go => Add<Killable>(go, "_maxHp", 1f, "_deathData", death));
		string tag = null;
		ent.LocalEvents.DetailedDeathListener += (e, d) => tag = d.deathTag;
		// A hit of 5 kills at once: the detailed death listener gets the tag and the die animation
		// starts.
		Hit(ent, 5);
		Assert.Equal("slain", tag);
		Assert.Equal("die", Playing(ent));
		// The object stays active through 20 steps and is gone after 35, the span in which the 0.5
		// death time runs out.
		Steps(20);
		Assert.True(ent.gameObject.activeSelf);
		Steps(15);
		Assert.False(ent.gameObject.activeSelf);
	}
}
