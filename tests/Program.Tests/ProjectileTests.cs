/*
 * Covers projectile hits, lifetime, bouncing, deflection, homing, acceleration and combining.
 * Prefab builds an inactive prefab holding a Projectile, a ProjectileTracer and each part passed
 * in. Fire wraps position, direction, owner, layers, power and target into ProjectileData and
 * takes an instance from ProjectileFactory.Instance. Tests advance with Steps and judge shots by
 * active state, CurrentData and the target's hp. Prefab and Damaging are internal so PushTests can
 * reuse them.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static EntityScene;
using static TestScene;

[Collection("engine")]
public class ProjectileTests
{
	/// <summary>A projectile prefab as the game holds it: the projectile, a tracer and the given parts.</summary>
	internal static Projectile Prefab(string name, float speed, float lifetime, params System.Action<GameObject>[] parts)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		// Shots live on the trigger layer, which the Shots mask below targets when one projectile
		// must hit another.
		go.layer = BCScene.TriggerLayer;
		Projectile proj = Add<Projectile>(go, "_speed", speed, "_lifetime", lifetime);
		Add<ProjectileTracer>(go, "_traceRadius", 0.1f);
		foreach (var part in parts) part(go);
		return proj;
	}

	/// <summary>
	/// Solid covers bodies and walls and is the default hit mask.
	/// </summary>
	const int Solid = (1 << BCScene.BodyLayer) | (1 << BCScene.WallLayer), Shots = 1 << BCScene.TriggerLayer;

	static Projectile Fire(Projectile prefab, Vector3 pos, Vector3 dir, Component owner = null, Transform target = null, int layers = Solid, float power = 1f)
	{
		// Every fired shot carries 1 damage.
		var hit = new HitData(pos, dir, owner, Damage(1));
		var data = new Projectile.ProjectileData(hit, layers, dir, owner, power, target);
		return ProjectileFactory.Instance.GetProjectile(prefab, null, pos, data);
	}

	internal static void Damaging(GameObject go)
	{
		// A damaging hit stops the shot.
		Add<ProjHitDamaging>(go, "_hitResult", Projectile.HitResult.ForceStop);
	}

	[Fact]
	public void AShotAtATargetAheadHitsItAndGoesAndOneThatHitsNothingGoesAtItsLifetime()
	{
		TestScene.Fresh();
		Room();
		Entity foe = Make("Foe", new Vector3(0, 0, 4), 3);
		Projectile prefab = Prefab("Arrow", 10, 1, Damaging);
		Steps(1);

		Projectile shot = Fire(prefab, new Vector3(0, 0.5f, 0), Vector3.forward);
		int disabled = 0;
		shot.OnDisabled += p => disabled++;
		Steps(30);
		// One hit of 1 damage is expected to leave the foe at 2 hp, and the shot is disabled with
		// OnDisabled raised once.
		Assert.Equal(2f, foe.GetEntityComponent<Killable>().CurrentHp);
		Assert.False(shot.gameObject.activeSelf);
		Assert.Equal(1, disabled);

		// Fired away from the foe, this shot only ends by its 1-unit lifetime, which must run out
		// between step 55 and step 65.
		Projectile miss = Fire(prefab, new Vector3(0, 0.5f, 0), Vector3.back);
		Steps(55);
		Assert.True(miss.gameObject.activeSelf);
		Steps(10);
		Assert.False(miss.gameObject.activeSelf);
		Assert.Equal(2f, foe.GetEntityComponent<Killable>().CurrentHp);
	}

	[Fact]
	public void AShotBouncesOffAReflectiveWallAndStopsAtItsLastBounce()
	{
		TestScene.Fresh();
		BCScene.World();
		// Reflective walls at z +3 and -3. The bouncing part allows 2 bounces.
		BCScene.Box("Mirror", new Vector3(0, 0.5f, 3), new Vector3(2, 1, 0.2f), BCScene.WallLayer).gameObject.AddComponent<Reflective>();
		BCScene.Box("Back", new Vector3(0, 0.5f, -3), new Vector3(2, 1, 0.2f), BCScene.WallLayer).gameObject.AddComponent<Reflective>();
		Projectile prefab = Prefab("Ball", 10, 3, go => Add<ProjHitBouncing>(go, "_bounceCount", 2));
		Steps(1);

		Projectile shot = Fire(prefab, new Vector3(0, 0.5f, 0), Vector3.forward);
		Vector3 stoppedAt = Vector3.zero;
		shot.OnDisabled += p => stoppedAt = p.transform.position;
		Steps(20);
		Assert.True(shot.gameObject.activeSelf);
		// After 20 steps the shot has bounced off the front mirror and heads along -z.
		Assert.Equal(-1f, shot.CurrentData.dir.z, 3);
		Assert.InRange(shot.transform.position.z, -1f, 2.8f);
		Steps(30);
		Assert.False(shot.gameObject.activeSelf);
		// The last allowed bounce stops it at the back wall, whose face is at z -2.9.
		Assert.InRange(stoppedAt.z, -2.8f, -2.5f);
	}

	[Fact]
	public void ADeflectingShotTurnsAnotherShotBackToItsOwnerSideUnlessItDiesOnDeflect()
	{
		TestScene.Fresh();
		BCScene.World();
		Entity hero = Make("Hero", new Vector3(-3, 0, 0), 3);
		Projectile enemyShot = Prefab("Fireball", 5, 3, Damaging);
		Projectile fragile = Prefab("Bubble", 5, 3, Damaging, go => go.AddComponent<ProjDeflectKill>());
		Projectile swing = Prefab("Swing", 5, 3, go => go.AddComponent<ProjHitDeflecting>());
		GameObject foe = new GameObject("Foe");
		Steps(1);

		Projectile shot = Fire(enemyShot, new Vector3(2, 0.5f, 0), Vector3.left, foe.transform);
		// The swing is owned by the hero and uses the Shots mask, so it hits the fireball.
		Projectile deflector = Fire(swing, new Vector3(-1, 0.5f, 0), Vector3.right, hero, null, Shots);
		Steps(20);
		Assert.False(deflector.gameObject.activeSelf);
		Assert.True(shot.gameObject.activeSelf);
		Assert.Equal(1f, shot.CurrentData.dir.x, 3);
		// The deflected fireball now flies +x and belongs to the hero.
		Assert.Same(hero, shot.CurrentData.owner);

		// ProjDeflectKill makes this shot disappear when deflected instead of turning.
		Projectile bubble = Fire(fragile, new Vector3(2, 0.5f, 2), Vector3.left, foe.transform);
		deflector = Fire(swing, new Vector3(-1, 0.5f, 2), Vector3.right, hero, null, Shots);
		Steps(20);
		Assert.False(bubble.gameObject.activeSelf);
		Assert.False(deflector.gameObject.activeSelf);
	}

	[Fact]
	public void ATrackingShotTurnsOntoItsTargetAndAnAcceleratingOneSpeedsUp()
	{
		TestScene.Fresh();
		Room();
		Entity foe = Make("Foe", new Vector3(3, 0, 3), 3);
		Projectile homing = Prefab("Homing", 4, 3, Damaging, go => Add<ProjTracking>(go, "_turnSpeed", 120f));
		Projectile rocket = Prefab("Rocket", 2, 3, go => Add<ProjAccelerating>(go, "_targetSpeed", 8f, "_acc", 6f));
		Steps(1);

		Projectile shot = Fire(homing, new Vector3(0, 0.5f, 0), Vector3.forward, null, foe.transform);
		Steps(90);
		// The homing shot is fired forward but must turn onto the foe at (3,0,3) and deal its 1
		// damage.
		Assert.Equal(2f, foe.GetEntityComponent<Killable>().CurrentHp);

		Projectile fast = Fire(rocket, new Vector3(0, 0.5f, -5), Vector3.left);
		Steps(30);
		// 5 is 2 + 6 × 0.5, the start speed plus half a second of acceleration. After 60 more
		// steps the speed is capped at the target of 8.
		Assert.Equal(5f, fast.MainMover.Velocity.magnitude, 1);
		Steps(60);
		Assert.Equal(8f, fast.MainMover.Velocity.magnitude, 3);
	}

	[Fact]
	public void TwoCombiningShotsMergeIntoOneOfTheirSummedPowerOrActAtTheirCap()
	{
		TestScene.Fresh();
		BCScene.World();
		Entity hero = Make("Hero", new Vector3(0, 0, -5), 0);
		Projectile big = Prefab("Big", 0, 3);
		GameAction burst = Add<GA_SetEntityVariable>(new GameObject("Burst"), "_var", "combo", "_value", 1);
		// Two "fire" shots merge into the stationary Big prefab. Reaching the power cap of 3 runs
		// the burst action, which sets the hero's "combo" to 1.
		Projectile small = Prefab("Small", 4, 3, go => Add<ProjHitCombining>(go, "_tag", "fire", "_addCombineTags", new string[0],
			"_combineResult", big, "_maxPower", 3f, "_onMaxPower", burst));
		Steps(1);

		Projectile a = Fire(small, new Vector3(-2, 0.5f, 0), Vector3.right, null, null, Shots);
		Projectile b = Fire(small, new Vector3(2, 0.5f, 0), Vector3.left, null, null, Shots);
		Steps(40);
		Assert.False(a.gameObject.activeSelf);
		Assert.False(b.gameObject.activeSelf);
		Projectile merged = System.Array.Find(Object.FindObjectsOfType<Projectile>(), p => p.name.StartsWith("Big"));
		// 1 + 1 = 2 is under the cap, so a Big of power 2 appears near their meeting point at x 0
		// and combo stays 0.
		Assert.Equal(2f, merged.CurrentData.power);
		Assert.InRange(merged.transform.position.x, -0.5f, 0.5f);
		Assert.Equal(0, hero.GetStateVariable("combo"));

		// Power 2 + 2 = 4 passes the cap of 3, so the burst runs. The test expects a single active
		// projectile afterwards.
		Fire(small, new Vector3(-2, 0.5f, 2), Vector3.right, hero, null, Shots, 2f);
		Fire(small, new Vector3(2, 0.5f, 2), Vector3.left, hero, null, Shots, 2f);
		Steps(40);
		Assert.Equal(1, hero.GetStateVariable("combo"));
		Assert.Single(System.Array.FindAll(Object.FindObjectsOfType<Projectile>(), p => p.gameObject.activeInHierarchy));
	}
}
