/*
 * Drives the AI state machine through whole NPCs. Each test builds an entity with Make and hangs
 * states, cancellers and actions on child objects through Part, setting their serialized fields by
 * name. It adds the AIController last, then steps the engine and checks animations, positions, hit
 * points, log lines and which controller owns the entity. Idle and Mode wrap the field setup, and
 * Follow records animation changes frame by frame. Every test starts from TestScene.Fresh, and the
 * engine collection keeps these tests from running in parallel with others that share the engine's
 * static state. The last two tests cover envirodeath cancelling and summed rumble output.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using static EntityScene;
using static TestScene;

/// <summary>
/// All classes in the engine collection run one after another, because they share the engine's
/// static state and the scene TestScene.Fresh rebuilds.
/// </summary>
[Collection("engine")]
public class AITests
{
	/// <summary>A child of the NPC holding one AI component, its fields set before it wakes.</summary>
	static T Part<T>(GameObject parent, string name, params object[] fields) where T : Component
	{
		GameObject go = new GameObject(name);
		// Passing false keeps the local transform at identity, so the part sits on the NPC rather
		// than keeping its own world position.
		go.transform.SetParent(parent.transform, false);
		return Add<T>(go, fields);
	}

	/// <summary>A serialized enum field set by the name of its value, as a scene file holds it.</summary>
	static T Mode<T>(T target, string field, string value)
	{
		// Non-public fields are included so private serialized fields resolve. A wrong field name
		// leaves f null, and f.FieldType then throws.
		FieldInfo f = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
		// Enum.Parse turns a name such as "Forward" into a value of the field's own enum type, as
		// a scene file stores it.
		TestScene.Set(target, field, Enum.Parse(f.FieldType, value));
		return target;
	}

	/// <summary>An idle state playing its animation for the given time (forever when negative).</summary>
	static IdleState Idle(GameObject npc, string name, float time, string anim, params object[] fields)
	{
		// The same value as both ends of the Range fixes the duration, so Idle(..., 0.5f, ...)
		// always lasts 0.5 s.
		IdleState idle = Part<IdleState>(npc, name, "_time", new Range(time, time), "_anim", anim);
		// The extra fields come as name and value pairs. The i + 1 bound skips a trailing name
		// that has no value instead of reading past the end.
		for (int i = 0; i + 1 < fields.Length; i += 2) TestScene.Set(idle, (string)fields[i], fields[i + 1]);
		return idle;
	}

	/// <summary>Runs frames, noting each new animation the entity plays.</summary>
	static void Follow(Entity ent, int frames, List<string> seen)
	{
		for (int i = 0; i < frames; i++)
		{
			Engine.Step();
			string now = Playing(ent);
			// An entry is added only when the animation differs from the last one recorded, so the
			// list holds transitions. A state entered again after another state shows up again.
			if (seen.Count == 0 || seen[seen.Count - 1] != now) seen.Add(now);
		}
	}

	static float Hp(Entity ent)
	{
		return ent.GetEntityComponent<Killable>().CurrentHp;
	}

	static HitResult HitBy(Entity ent, Entity attacker, DamageType type)
	{
		return ent.GetComponent<Hittable>().DoHit(new HitData(ent.WorldPosition, Vector3.forward, attacker, Damage(0.5f, type)));
	}

	static DummyNavAgent NavPrefab()
	{
		// The template is kept inactive so it never wakes as a live agent itself.
		GameObject go = new GameObject("NavAgent");
		go.SetActive(false);
		return go.AddComponent<DummyNavAgent>();
	}

	[Fact]
	public void TheMainScenesEnemyPatrolsSeesThePlayerComingChasesAndHitsThem()
	{
		TestScene.Fresh();
		Engine.SceneLoader = Scenes.Load;
		Entity player = null;
		PlayerSpawner.RegisterSpawnListener((p, c, pc) => player = p);
		// The real title scene loads through Scenes.Load. Return is held for exactly one frame to
		// start the game, and the spawn listener captures the player entity.
		Application.LoadLevel(Scenes.Title);
		Steps(2);
		Input.SetKey(KeyCode.Return, true);
		Steps(1);
		Input.SetKey(KeyCode.Return, false);
		Steps(3);
		Entity enemy = null;
		// The enemy is the controller that controls the entity on its own object. If several
		// match, the last one found wins.
		foreach (AIController ai in UnityEngine.Object.FindObjectsOfType<AIController>())
			if (ai.HasEntity(ai.GetComponent<Entity>())) enemy = ai.GetComponent<Entity>();
		Assert.NotNull(enemy);

		Vector3 start = enemy.WorldPosition;
		// Left alone for 60 frames, the enemy patrols: x moves by 1.5 to 2.5 and z stays put.
		Steps(60);
		Assert.InRange(enemy.WorldPosition.x, start.x + 1.5f, start.x + 2.5f);
		Assert.Equal(start.z, enemy.WorldPosition.z, 1);
		// Right then Up are each held for 30 frames to walk the player into the enemy's view.
		foreach (KeyCode key in new[] { KeyCode.RightArrow, KeyCode.UpArrow })
		{
			Input.SetKey(key, true);
			Steps(30);
			Input.SetKey(key, false);
		}
		// All 6 hit points are still there before the chase starts.
		Assert.Equal(6f, Hp(player));
		Steps(240);
		// After 240 more frames the enemy has closed to within 1.3 and landed between one and five
		// points of damage.
		Assert.True((enemy.WorldPosition - player.WorldPosition).magnitude < 1.3f, "came to the player");
		Assert.InRange(Hp(player), 1f, 5f);
	}

	[Fact]
	public void AnNpcRunsItsStatesInTurnRunsOnHitWhenDamagedAndIsDroppedWhenDead()
	{
		TestScene.Fresh();
		Room();
		AIController ai = null;
		// Rest (0.5 s) leads to Walk (0.5 s forward). Flinch (0.25 s) leads back to Rest. The
		// onHit action switches to Flinch. The NPC has 2 hit points.
		Entity npc = Make("Npc", Vector3.zero, 2, go => Animated(go, "idle", "walk", "rest", "flinch"), go =>
		{
			IdleState rest = Idle(go, "Rest", 0.5f, "rest");
			MoveState walk = Mode(Part<MoveState>(go, "Walk", "_value", new Range(0.5f, 0.5f)), "_mode", "Forward");
			TestScene.Set(rest, "_nextState", walk);
			IdleState flinch = Idle(go, "Flinch", 0.25f, "flinch", "_nextState", rest);
			ai = Add<AIController>(go, "_onHit", Part<SwitchStateAction>(go, "OnHit", "_result", flinch));
		});

		// At 60 frames per second the 0.5 s rest takes 30 frames, so after 25 frames it still
		// rests and has not moved.
		Steps(25);
		Assert.Equal("rest", Playing(npc));
		Assert.Equal(Vector3.zero, npc.WorldPosition);
		Steps(30);
		Assert.Equal("walk", Playing(npc));
		// Walk has no next state and there is no main selector, so the controller logs the
		// fallback and returns to state 0. State 0 is Rest, the first state created.
		List<string> log = BCScene.Logged(20);
		float z = npc.WorldPosition.z;
		Assert.InRange(z, 1.8f, 2.1f);
		Assert.Contains("Npc main state selector failed, falling back to state 0", log);
		// The z position is unchanged 10 frames later, which shows the NPC is resting again.
		Steps(10);
		Assert.Equal(z, npc.WorldPosition.z, 3);
		Steps(20);
		Assert.True(npc.WorldPosition.z > z + 0.2f, "walks again after resting");

		// The first hit leaves 1 of 2 hit points and switches to Flinch at once, with no frame
		// stepped.
		Hit(npc, 1);
		Assert.Equal("flinch", Playing(npc));
		// 20 frames cover Flinch's 15 frames, after which its next state, Rest, plays.
		Steps(20);
		Assert.Equal("rest", Playing(npc));
		Assert.True(ai.HasEntity(npc));
		// The second hit kills the NPC, and one frame later the controller no longer holds it.
		Hit(npc, 1);
		Steps(1);
		Assert.False(ai.HasEntity(npc));
	}

	[Fact]
	public void AnEndedStateGoesToTheCancellersResultElseItsNextStateElseTheMainSelectorElseStateZero()
	{
		TestScene.Fresh();
		Room();
		// A idles forever until its canceller moves it to C after 0.1 s. C's canceller has no
		// result, so when it fires after 0.05 s C falls to its next state D. D ends after 0.1 s
		// with neither canceller nor next state, so the main selector decides, and state 0 is A.
		Entity npc = Make("Npc", Vector3.zero, 0, go => Animated(go, "idle", "a", "c", "d", "e"), go =>
		{
			IdleState a = Idle(go, "A", -1, "a");
			IdleState c = Idle(go, "C", 0.1f, "c");
			IdleState d = Idle(go, "D", 0.1f, "d");
			IdleState e = Idle(go, "E", -1, "e");
			TestScene.Set(a, "_canceller", Part<TimedCanceller>(a.gameObject, "ToC", "_minTime", 0.1f, "_maxTime", 0.1f, "_result", c));
			TestScene.Set(c, "_canceller", Part<TimedCanceller>(c.gameObject, "Early", "_minTime", 0.05f, "_maxTime", 0.05f));
			TestScene.Set(c, "_nextState", d);
			var seen = new ExprSelector.Data { expr = "seen > 0", result = e };
			Add<AIController>(go, "_mainSelector", Part<ExprSelector>(go, "Main", "_exprs", new[] { seen }));
		});

		var states = new List<string>();
		// 24 frames at 60 per second run A for 6 frames, C for about 3, D for 6, A for 6, and the
		// start of C.
		Follow(npc, 24, states);
		Assert.Equal(new[] { "a", "c", "d", "a", "c" }, states);
		// The selector's expression now holds, so when D ends next the selector picks E, which
		// runs forever.
		npc.SetStateVariable("seen", 1);
		Follow(npc, 30, states);
		Assert.Equal(new[] { "a", "c", "d", "a", "c", "d", "e" }, states);
	}

	[Fact]
	public void APatrollingNpcWalksItsThreePointPathPointToPointAndStopsAtTheEnd()
	{
		TestScene.Fresh();
		Room();
		// Three points: along x to (4, 0, 0), then along z to (4, 0, 4). The NPC starts 0.5 off
		// the first point, at z 0.5.
		GameObject path = new GameObject("Route");
		foreach (Vector3 p in new[] { new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 0, 4) })
		{
			GameObject pt = new GameObject("Point");
			pt.transform.SetParent(path.transform, false);
			pt.transform.position = p;
		}
		path.AddComponent<PatrolPath>();
		Entity npc = Make("Npc", new Vector3(0, 0, 0.5f), 0, go =>
		{
			// The state finds the path by the name of the Route object.
			Part<PatrolState>(go, "Patrol", "_fallbackPathName", "Route");
			Add<AIController>(go);
		});

		Steps(45);
		// After 45 frames the NPC is most of the way along the first leg, with z between 0 and
		// 0.5.
		Assert.InRange(npc.WorldPosition.x, 2.5f, 3.5f);
		Assert.InRange(npc.WorldPosition.z, 0f, 0.5f);
		Steps(30);
		// After 30 more frames it has turned onto the second leg near x = 4.
		Assert.InRange(npc.WorldPosition.x, 3.4f, 4f);
		Assert.InRange(npc.WorldPosition.z, 0.7f, 2.5f);
		Steps(60);
		// After 60 more frames it has stopped about 0.6 short of the last point, near (3.9, 3.4).
		Assert.Equal(3.9f, npc.WorldPosition.x, 1);
		Assert.Equal(3.4f, npc.WorldPosition.z, 1);
	}

	[Fact]
	public void AGuardTurnsToATargetInItsConeAndShootsOnceAfterAimAndStartup()
	{
		TestScene.Fresh();
		Room();
		// The hero starts 1.3 away, behind the guard on the negative z side.
		Entity hero = Make("Hero", new Vector3(0, 0, -1.3f), 3);
		Entity npc = Make("Guard", Vector3.zero, 0, go => Attacker(go, 1), go => Animated(go, "idle", "attack", "watch", "aim"), go =>
		{
			GuardState guard = Part<GuardState>(go, "Guard", "_anim", "watch", "_angle", 90f, "_distance", 2f,
				"_traceLayer", (LayerMask)(1 << BCScene.BodyLayer));
			ShootState shoot = Part<ShootState>(go, "Shoot", "_attackName", "attack", "_turnSpeed", 720f, "_aimAnim", "aim",
				"_aim", 0.2f, "_startup", 0.2f, "_recovery", 0.2f);
			TestScene.Set(guard, "_nextState", shoot);
			TestScene.Set(shoot, "_nextState", Idle(go, "Done", -1, "idle"));
			Add<AIController>(go);
		});

		Steps(30);
		Assert.Equal("watch", Playing(npc));
		// The hero is now about 1.61 away, within 2, but about 60° off the z axis. Only the later
		// spot at about 27° starts aiming, so an angle of 90 acts as a full cone width of ±45°.
		hero.MovePosition(new Vector3(1.4f, 0, 0.8f));
		Steps(30);
		Assert.Equal("watch", Playing(npc));
		// This spot is about 1.34 away and 27° off, inside both the range and the cone.
		hero.MovePosition(new Vector3(0.6f, 0, 1.2f));
		Steps(2);
		Assert.Equal("aim", Playing(npc));
		// 12 frames at 720°/s allow up to 144° of turning, enough to face the hero. Only 14 frames
		// have passed, fewer than the 24 that aiming plus startup (0.4 s) take, so the hero is
		// still at 3.
		Steps(12);
		Vector3 toHero = (hero.WorldPosition - npc.WorldPosition).normalized;
		Assert.True(Vector3.Dot(npc.ForwardVector, toHero) > 0.99f, "turned to the target");
		Assert.Equal(3f, Hp(hero));
		// The shot has landed: one point of damage, the amount Attacker was given.
		Steps(30);
		Assert.Equal(2f, Hp(hero));
		// The Done state idles forever, so there is no second shot.
		Steps(60);
		Assert.Equal(2f, Hp(hero));
	}

	[Fact]
	public void AnIdleNpcsScanSeesAnEntityOnlyWithinRadiusAndConeThenChasesIt()
	{
		TestScene.Fresh();
		Room();
		Entity npc = Make("Npc", Vector3.zero, 0, go =>
		{
			IdleState idle = Idle(go, "Idle", -1, null);
			ChaseState chase = Part<ChaseState>(go, "Chase", "_navPrefab", NavPrefab());
			TestScene.Set(idle, "_canceller", Part<TargetScanCanceller>(idle.gameObject, "Scan", "_useAngle", true, "_angle", 90f,
				"_radius", 4f, "_traceLayer", (LayerMask)(1 << BCScene.BodyLayer), "_result", chase));
			Add<AIController>(go);
		});
		float off = 55 * Mathf.Deg2Rad;
		// At 55° off the facing and 3 away, the hero is inside the 4 radius but outside the ±45°
		// cone.
		Entity hero = Make("Hero", new Vector3(3 * Mathf.Sin(off), 0, 3 * Mathf.Cos(off)), 0);

		Steps(20);
		Assert.Equal(Vector3.zero, npc.WorldPosition);
		// On the axis but 4.6 away, the hero is now outside the 4 radius.
		hero.MovePosition(new Vector3(0, 0, 4.6f));
		Steps(20);
		Assert.Equal(Vector3.zero, npc.WorldPosition);

		off = 30 * Mathf.Deg2Rad;
		// At 30° and 3 away the hero is inside both limits, so the scan cancels into the chase.
		hero.MovePosition(new Vector3(3 * Mathf.Sin(off), 0, 3 * Mathf.Cos(off)));
		Steps(5);
		float last = (hero.WorldPosition - npc.WorldPosition).magnitude;
		for (int i = 0; i < 20; i++)
		{
			Engine.Step();
			float dist = (hero.WorldPosition - npc.WorldPosition).magnitude;
			Assert.True(dist < last, "closer each frame");
			last = dist;
		}
		// The target moves behind the NPC. The chase keeps following it and closes within 1 in 60
		// frames.
		hero.MovePosition(new Vector3(-3, 0, 0));
		Steps(60);
		Assert.True((hero.WorldPosition - npc.WorldPosition).magnitude < 1f, "followed the target");
	}

	[Fact]
	public void AGameEventEndsTheStateOnTheNextTickAndDamageOfTheGivenTypeMakesTheAttackerTheTarget()
	{
		TestScene.Fresh();
		Room();
		DamageType fire = ScriptableObject.CreateInstance<DamageType>();
		Entity attacker = Make("Attacker", new Vector3(-2, 0, 0), 0);
		// Wait runs forever under a compound canceller. The alarm event leads to Alert (0.2 s,
		// then back to Wait). Melee damage leads to Strike, which has a 0.5 s cooldown before
		// returning to Wait.
		Entity npc = Make("Npc", Vector3.zero, 10, go => Attacker(go, 1), go => Animated(go, "idle", "wait", "alert", "attack"), go =>
		{
			IdleState wait = Idle(go, "Wait", -1, "wait");
			AttackState strike = Part<AttackState>(go, "Strike", "_attackName", "attack", "_cooldown", 0.5f, "_nextState", wait);
			IdleState alert = Idle(go, "Alert", 0.2f, "alert", "_nextState", wait);
			CompoundCanceller both = Part<CompoundCanceller>(wait.gameObject, "Cancel");
			Part<GameEventCanceller>(both.gameObject, "Alarm", "_event", "alarm", "_result", alert);
			Part<DamageCanceller>(both.gameObject, "Damage", "_damageTypes", new[] { Melee }, "_result", strike);
			TestScene.Set(wait, "_canceller", both);
			Add<AIController>(go);
		});

		Steps(2);
		// The event is only noted when sent: the animation stays "wait" until the next step.
		GenericGameEvents.Instance.SendEvent("alarm");
		Assert.Equal("wait", Playing(npc));
		Steps(1);
		Assert.Equal("alert", Playing(npc));
		// 15 frames cover Alert's 12, so Wait returns with its canceller listening again.
		Steps(15);
		Assert.Equal("wait", Playing(npc));

		// Fire is not in the canceller's damage types, so this hit changes nothing. The 10 hit
		// points absorb both 0.5 hits.
		HitBy(npc, attacker, fire);
		Steps(2);
		Assert.Equal("wait", Playing(npc));
		HitBy(npc, attacker, Melee);
		Steps(1);
		Assert.Equal("attack", Playing(npc));
		// The strike faces the attacker standing on the negative x side.
		Assert.Equal(-1f, npc.ForwardVector.x, 2);
		Steps(40);
		Assert.Equal("wait", Playing(npc));
		GenericGameEvents.Instance.SendEvent("alarm");
		Steps(1);
		Assert.Equal("alert", Playing(npc));

		// Alert has no canceller, and those that went with the earlier states listen no more.
		const BindingFlags hidden = BindingFlags.Instance | BindingFlags.NonPublic;
		// Alert has no canceller, so no damage listener remains on the entity and no listener
		// remains on the alarm event. Both are read by reflection from private fields.
		Assert.Null(typeof(EntityEventsOwner).GetField("DamageListener", hidden).GetValue(npc.LocalEvents));
		var events = (Dictionary<string, List<GenericGameEvents.EventFunc>>)typeof(GenericGameEvents).GetField("listeners", hidden).GetValue(GenericGameEvents.Instance);
		Assert.Empty(events["alarm"]);
	}

	[Fact]
	public void ADistanceCancellerEndsAMoveFartherThanItsDistanceFromItsStart()
	{
		TestScene.Fresh();
		Room();
		Entity npc = Make("Npc", Vector3.zero, 0, go =>
		{
			// Walk goes forward for 5 s, but its canceller ends the move once the NPC is more than
			// 1 from where the walk started.
			MoveState walk = Mode(Part<MoveState>(go, "Walk", "_value", new Range(5, 5)), "_mode", "Forward");
			DistanceCanceller far = Mode(Part<DistanceCanceller>(walk.gameObject, "Far", "_distance", 1f), "_targetMode", "StartPoint");
			Mode(far, "_distMode", "FartherThan");
			TestScene.Set(far, "_result", Idle(go, "Stop", -1, null));
			TestScene.Set(walk, "_canceller", far);
			Add<AIController>(go);
		});
		Steps(60);
		// The NPC stops just past 1, between 1 and 1.1.
		Assert.InRange(npc.WorldPosition.z, 1f, 1.1f);
	}

	[Fact]
	public void OnHitTakesTheAttackerAsTargetAndAClearedTargetIsNotChased()
	{
		TestScene.Fresh();
		Room();
		Entity attacker = Make("Attacker", new Vector3(-4, 0, 0), 0);
		Entity npc = Make("Npc", Vector3.zero, 10, go =>
		{
			// Wait, created first, is state 0. A hit picks the attacker as target and falls back
			// to Pursue. Pursue hands over to Forget once closer than 1.5. Forget clears the
			// target on start and after 0.2 s returns to Pursue, which then has no target.
			Idle(go, "Wait", -1, null);
			ChaseState pursue = Part<ChaseState>(go, "Pursue", "_navPrefab", NavPrefab());
			IdleState forget = Idle(go, "Forget", 0.2f, null, "_nextState", pursue,
				"_onStart", Part<ClearDataAction>(go, "Clear", "_clearTarget", true));
			DistanceCanceller near = Mode(Part<DistanceCanceller>(pursue.gameObject, "Near", "_distance", 1.5f, "_result", forget), "_distMode", "CloserThan");
			TestScene.Set(pursue, "_canceller", near);
			TestScene.Set(pursue, "_nextState", forget);
			Add<AIController>(go, "_onHit", Part<HitDataSelectAction>(go, "OnHit", "_fallback", pursue));
		});

		Steps(5);
		Assert.Equal(Vector3.zero, npc.WorldPosition);
		HitBy(npc, attacker, Melee);
		Steps(60);
		float dist = (attacker.WorldPosition - npc.WorldPosition).magnitude;
		// The pursuit stopped just inside the 1.5 limit.
		Assert.InRange(dist, 1.3f, 1.5f);
		attacker.MovePosition(new Vector3(-4, 0, 4));
		Vector3 at = npc.WorldPosition;
		// The target was cleared, so the chase neither moves nor follows, and logs the missing
		// target instead.
		List<string> log = BCScene.Logged(60);
		Assert.Equal(at, npc.WorldPosition);
		Assert.Contains(log, l => l.Contains("expected target but state data contained none"));
	}

	[Fact]
	public void AnOnHitActionThatPicksNoStateReplacesTheStoredTargetWithTheLatestAttacker()
	{
		TestScene.Fresh();
		Room();
		Entity first = Make("First", new Vector3(-4, 0, 0), 0), second = Make("Second", new Vector3(4, 0, 0), 0);
		Entity npc = Make("Npc", Vector3.zero, 10, go =>
		{
			IdleState wait = Idle(go, "Wait", 0.5f, null);
			TestScene.Set(wait, "_nextState", Part<ChaseState>(go, "Pursue", "_navPrefab", NavPrefab()));
			// Without a fallback state, the action only stores the attacker as target. The next
			// hit overwrites it, and Wait's next state, Pursue, uses the stored one.
			Add<AIController>(go, "_onHit", Part<HitDataSelectAction>(go, "OnHit"));
		});

		Steps(2);
		HitBy(npc, first, Melee);
		HitBy(npc, second, Melee);
		Steps(60);
		// The NPC heads toward the second attacker, who stands at x = 4.
		Assert.True(npc.WorldPosition.x > 1f, "chases the latest attacker");
	}

	[Fact]
	public void AShotWithoutStartupFiresAfterAimingAndAJumpWithoutBeforeTimeStartsAndEnds()
	{
		TestScene.Fresh();
		Room();
		Entity hero = Make("Hero", new Vector3(0.6f, 0, 1.2f), 3);
		Make("Guard", Vector3.zero, 0, go => Attacker(go, 1), go =>
		{
			GuardState guard = Part<GuardState>(go, "Guard", "_angle", 90f, "_distance", 2f, "_traceLayer", (LayerMask)(1 << BCScene.BodyLayer));
			// A startup of 0 still fires once aiming is done: the hero drops from 3 to 2.
			ShootState shoot = Part<ShootState>(go, "Shoot", "_attackName", "attack", "_turnSpeed", 720f, "_aim", 0.2f, "_startup", 0f);
			TestScene.Set(guard, "_nextState", shoot);
			TestScene.Set(shoot, "_nextState", Idle(go, "Done", -1, null));
			Add<AIController>(go);
		});
		Entity jumper = Make("Jumper", new Vector3(-5, 0, -5), 0, go => Animated(go, "idle", "landed"), go =>
		{
			Jump(go, "jump", 1);
			// With zero before and after times the jump still starts and ends, and hands over to
			// Landed.
			TestScene.Set(Part<JumpState>(go, "Jump", "_beforeTime", 0f, "_afterTime", 0f), "_nextState", Idle(go, "Landed", -1, "landed"));
			Add<AIController>(go);
		});

		Steps(60);
		Assert.Equal(2f, Hp(hero));
		Assert.Equal("landed", Playing(jumper));
	}

	[Fact]
	public void StartActionsUpdateVariablesPickByExpressionSendGameActionsAndRemoveTheEntity()
	{
		TestScene.Fresh();
		Room();
		AIController ai = null;
		Entity npc = Make("Npc", Vector3.zero, 0, go =>
		{
			// Count lasts 0.05 s (3 frames) and restarts itself, so its start actions run again
			// every cycle.
			IdleState count = Idle(go, "Count", 0.05f, null);
			TestScene.Set(count, "_nextState", count);
			GroupAction group = Part<GroupAction>(count.gameObject, "OnStart", "_actions", new List<AIAction>());
			// Add is created before Pick in the group, so count is incremented before the rules
			// are checked.
			Part<UpdateVarAction>(group.gameObject, "Add", "_exprs", new[] { new UpdateVarAction.Expr { _var = "count", _expr = "count + 1" } });
			var sendAction = Part<SendGameActionAction>(go, "Send", "_action", Part<GA_SendEvent>(go, "Event", "_eventName", "counted"));
			var waits = Part<UpdateVarAction>(go, "Waits", "_exprs", new[] { new UpdateVarAction.Expr { _var = "waits", _expr = "waits + 1" } });
			var odd = Part<UpdateVarAction>(go, "Odd", "_exprs", new[] { new UpdateVarAction.Expr { _var = "odd", _expr = "odd + 1" } });
			// As the assertions show, an _else entry runs only when no earlier entry matched. At
			// count 1 and 2, "count < 3" matches, so waits reaches 2 and the "count == 1" entry
			// never runs, leaving odd at 0. At count 3 both plain entries run: the event is sent
			// and the entity is removed, which stops the loop with count at 3.
			Part<SelectiveGroupAction>(group.gameObject, "Pick", "_actions", new[] {
				new SelectiveGroupAction.Data { _if = "count == 3", _result = sendAction },
				new SelectiveGroupAction.Data { _if = "count == 3", _result = Part<RemoveEntityAction>(go, "Remove") },
				new SelectiveGroupAction.Data { _if = "count < 3", _result = waits, _else = true },
				new SelectiveGroupAction.Data { _if = "count == 1", _result = odd, _else = true },
			});
			TestScene.Set(count, "_onStart", group);
			ai = Add<AIController>(go);
		});
		var sent = new List<object>();
		// The listener collects each "counted" event, and the tag stops it before the counts are
		// checked.
		GenericGameEvents.Tag tag = GenericGameEvents.Instance.AddListener("counted", sent.Add);

		Steps(30);
		tag.Stop();
		Assert.Equal(3, npc.GetStateVariable("count"));
		Assert.Equal(2, npc.GetStateVariable("waits"));
		Assert.Equal(0, npc.GetStateVariable("odd"));
		Assert.Single(sent);
		Assert.True(npc.InactiveOrDead);
		Assert.False(ai.HasEntity(npc));
	}

	[Fact]
	public void ASwitchControllerActionHandsTheEntityToTheFactorysControllerWhichRunsItsStates()
	{
		TestScene.Fresh();
		Room();
		GameObject prefab = new GameObject("Guards");
		// The controller on the prefab only serves as a key: the factory creates the live
		// controller, so the live one is not the prefab itself.
		Idle(prefab, "Stand", -1, "stand");
		AIController guards = prefab.AddComponent<AIController>();

		AIController own = null;
		Entity npc = Make("Npc", Vector3.zero, 0, go => Animated(go, "idle", "sit", "stand"), go =>
		{
			IdleState sit = Idle(go, "Sit", 0.1f, "sit");
			TestScene.Set(sit, "_nextState", Idle(go, "Hand", -1, null,
				"_onStart", Part<SwitchControllerAction>(go, "Switch", "_newController", guards)));
			own = Add<AIController>(go);
		});

		// Sit lasts 0.1 s (6 frames). An NPC whose controller was added directly has none recorded
		// in the factory yet.
		Steps(3);
		Assert.Equal("sit", Playing(npc));
		Assert.Null(ControllerFactory.Instance.GetControllerForEnt(npc));
		// Hand's start action has now moved the entity to the factory's controller for guards,
		// which plays Stand.
		Steps(10);
		ControllerBase now = ControllerFactory.Instance.GetControllerForEnt(npc);
		Assert.NotNull(now);
		Assert.NotSame(guards, now);
		Assert.Same(now, ControllerFactory.Instance.GetController(guards));
		Assert.False(own.HasEntity(npc));
		Assert.False(guards.HasEntity(npc));
		Assert.Equal("stand", Playing(npc));
	}

	[Fact]
	public void ARoomEventHandsTheNamedEntityFromItsControllerToTheNewOneWhichRunsItsStates()
	{
		TestScene.Fresh();
		LevelRoom room = RoomScene.Room(RoomScene.Level(), "Room", Vector3.zero);
		GameObject sitters = new GameObject("Sitters"), guards = new GameObject("Guards");
		Idle(sitters, "Sit", -1, "sit");
		Idle(guards, "Stand", -1, "stand");
		AIController sitPrefab = sitters.AddComponent<AIController>(), guardPrefab = guards.AddComponent<AIController>();
		Entity npc = Make("Npc", new Vector3(2, 0, 0), 0, go => Animated(go, "idle", "sit", "stand"), go => go.AddComponent<EntityTag>());
		AIController old = ControllerFactory.Instance.GetController(sitPrefab);
		// The entity starts under the factory's controller for the sitters prefab.
		old.ControlEntity(npc);
		GameObject obj = RoomScene.Obj(room, "Action", Vector3.zero);
		DummyAction action = obj.AddComponent<DummyAction>();
		DummyTrigger trigger = Add<DummyTrigger>(obj, "_targets", new RoomAction[] { action });
		Add<ChangeEntityControllerEventObserver>(obj, "_action", action, "_entityName", "Npc", "_newCont", guardPrefab);
		obj.SetActive(true);
		Steps(2);
		room.Activate();
		Assert.Equal("sit", Playing(npc));

		// The observer looks up the entity named "Npc" and moves it to the controller built for
		// guardPrefab.
		trigger.Fire();
		Steps(2);
		Assert.False(old.HasEntity(npc));
		Assert.Same(ControllerFactory.Instance.GetController(guardPrefab), ControllerFactory.Instance.GetControllerForEnt(npc));
		Assert.Equal("stand", Playing(npc));
	}

	[Fact]
	public void AnEnvirodeathCancellerHoldsItsModeOnADeathableWhileItIsInside()
	{
		TestScene.Fresh();
		Room();
		// The box is on the trigger layer. Its canceller covers only the "pit" mode.
		BC_ColliderAABB zone = BCScene.Box("Bridge", new Vector3(3, 0.5f, 0), new Vector3(1, 1, 1), BCScene.TriggerLayer, true);
		zone.gameObject.AddComponent<EnvirodeathCanceller>();
		TestScene.Set(zone.GetComponent<EnvirodeathCanceller>(), "_mode", "pit");
		Entity ent = Make("Walker", Vector3.zero, 0, go => go.AddComponent<Envirodeathable>());
		Envirodeathable deathable = ent.GetComponent<Envirodeathable>();
		var pit = new Envirodeathable.DeathData { mode = "pit" };

		// The walker heads along +x through the box. It is inside after 45 frames and past it
		// after 30 more.
		ent.SetMoveDirection(Vector3.right, true);
		Steps(45);
		Assert.True(deathable.IsCancelled(pit));
		Assert.False(deathable.IsCancelled(new Envirodeathable.DeathData { mode = "lava" }));
		Steps(30);
		Assert.False(deathable.IsCancelled(pit));
	}

	[Fact]
	public void PushedRumbleReachesTheDeviceAsTheSumOfThePushesAndStopsWhenTheyEnd()
	{
		TestScene.Fresh();
		// Flat gives a constant curve over 0..1, so each rumble has a fixed value.
		AnimationCurve Flat(float v) { return AnimationCurve.Linear(0, v, 1, v); }
		GameObject quickGo = new GameObject("Quick");
		quickGo.SetActive(false);
		RumbleQuickEffect quick = Add<RumbleQuickEffect>(quickGo, "_time", 0.25f, "_xCurve", Flat(1), "_yCurve", Flat(0), "_scaleCurve", Flat(0.5f));
		GameObject longGo = new GameObject("Long");
		longGo.SetActive(false);
		RumbleEffect loop = Add<RumbleEffect>(longGo, "_fadeTime", 0.1f, "_xCurve", Flat(0), "_yCurve", Flat(0.5f), "_scaleCurve", Flat(0.25f));

		List<string> log = BCScene.Logged(5, () =>
		{
			EffectFactory.Instance.PlayQuickEffect(quick, Vector3.zero);
			EffectFactory.Instance.CreateEffect(loop, new BaseEffect.EffectData());
		});
		// While both run, x, y and scale add up: (1 + 0, 0 + 0.5) * (0.5 + 0.25).
		Assert.Equal("Rumble rumble at (1.0, 0.5) * 0.75", log[log.Count - 1]);
		log = BCScene.Logged(20);
		// The quick effect lasts 0.25 s and is gone after these 20 frames, leaving only the loop's
		// values.
		Assert.Equal("Rumble rumble at (0.0, 0.5) * 0.25", log[log.Count - 1]);
		Assert.DoesNotContain("Stop rumble", log);
		// Stops every live RumbleEffect except the inactive template, which leaves the created
		// copy. After its 0.1 s fade exactly one stop reaches the device.
		foreach (RumbleEffect e in UnityEngine.Object.FindObjectsOfType<RumbleEffect>()) if (e != loop) e.Stop();
		log = BCScene.Logged(10);
		Assert.Equal("Stop rumble", log[log.Count - 1]);
		Assert.Single(log.FindAll(l => l == "Stop rumble"));
	}
}
