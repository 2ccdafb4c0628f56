/*
 * Covers pushing: a hero with an EntityPusher walks into EntityPushable crates, a pushing
 * projectile floats a crate along the curves in PushActionData, and a PushTrigger fires on a
 * sustained push from its allowed side. Crates sit on the wall layer with infinite collider mass,
 * so plain body contact does not move them.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static EntityScene;
using static TestScene;

[Collection("engine")]
public class PushTests
{
	static PushActionData Data()
	{
		// Pushes last 0.5 s and floats 1 s. The X curve runs linearly from 0 to 1, and the Y curve
		// rises to 1 at half time and returns to 0, giving an arc 1 high. Wall and float checks
		// use the wall layer.
		return TestScene.Asset<PushActionData>("Push", "_pushTime", 0.5f, "_floatTime", 1f,
			"_timeFloatX", AnimationCurve.Linear(0, 0, 1, 1),
			"_timeFloatY", new AnimationCurve(new Keyframe(0, 0, 4, 4), new Keyframe(0.5f, 1, 0, 0), new Keyframe(1, 0, -4, -4)),
			"_wallCheckLayer", (LayerMask)(1 << BCScene.WallLayer), "_floatCheckLayer", (LayerMask)(1 << BCScene.WallLayer));
	}

	/// <summary>A crate entity that the player can push, standing in the player's way.</summary>
	static Entity Crate(Vector3 pos, bool canPush, bool canFloat)
	{
		return Make("Crate", pos, 0, go => go.layer = BCScene.WallLayer, go => TestScene.Set(go.GetComponent<BC_ColliderSphere>(), "_mass", float.PositiveInfinity),
			go => Add<EntityPushable>(go, "_actionName", "pushed", "_canBePushed", canPush, "_canBeFloated", canFloat, "_pushData", Data()));
	}

	static void Pusher(GameObject go)
	{
		// The hero pushes 1 unit after pressing for 0.5 s, within 90 degrees of the crate.
		Add<EntityPusher>(go, "_pushDist", 1f, "_pushTime", 0.5f, "_pushAngle", 90f);
	}

	[Fact]
	public void WalkingIntoACrateForThePushTimeMovesItOnePushDistance()
	{
		TestScene.Fresh();
		Room();
		Entity crate = Crate(new Vector3(2, 0, 0), true, false);
		Entity hero = Make("Hero", Vector3.zero, 0, Pusher);
		Steps(1);

		hero.SetMoveDirection(Vector3.right, true);
		Steps(40);
		// After 40 steps the crate has not moved. After 90 it has moved exactly one push distance,
		// to x 3, with no sideways drift.
		Assert.Equal(2f, crate.WorldPosition.x, 3);
		Steps(50);
		Assert.Equal(3f, crate.WorldPosition.x, 2);
		Assert.Equal(0f, crate.WorldPosition.z, 2);
	}

	[Fact]
	public void AWallBehindTheCrateShortensThePushAndAGlancingWalkPushesNothing()
	{
		TestScene.Fresh();
		Room();
		// The thin wall's face at x 3.1 stops the crate short of x 3.
		BCScene.Box("Wall", new Vector3(3.2f, 0.5f, 0), new Vector3(0.2f, 1, 2), BCScene.WallLayer);
		Entity crate = Crate(new Vector3(2, 0, 0), true, false);
		Entity hero = Make("Hero", Vector3.zero, 0, Pusher);
		Steps(1);

		hero.SetMoveDirection(Vector3.right, true);
		Steps(90);
		Assert.InRange(crate.WorldPosition.x, 2.1f, 2.8f);

		Entity other = Crate(new Vector3(-2, 0, 0), true, false);
		// The hero is off to the side by -0.6 and walks at an angle. The test expects this
		// approach to push nothing.
		hero.MovePosition(new Vector3(-2.75f, 0, -0.6f));
		hero.SetMoveDirection(new Vector3(1, 0, 0.5f).normalized, true);
		Steps(60);
		Assert.Equal(-2f, other.WorldPosition.x, 3);
		Assert.Equal(0f, other.WorldPosition.z, 3);
	}

	[Fact]
	public void APushingShotFloatsACrateAlongItsArcAndARigidCrateIgnoresIt()
	{
		TestScene.Fresh();
		Room();
		// The first crate can only be floated and the second can only be pushed.
		Entity crate = Crate(new Vector3(0, 0, 3), false, true);
		Entity rigid = Crate(new Vector3(4, 0, 3), true, false);
		Projectile gust = ProjectileTests.Prefab("Gust", 10, 1, go => Add<ProjHitPushing>(go, "_hitResult", Projectile.HitResult.ForceStop, "_baseDist", 2f));
		Steps(1);

		var data = new Projectile.ProjectileData(default(HitData), 1 << BCScene.WallLayer, Vector3.forward, null);
		Projectile shot = ProjectileFactory.Instance.GetProjectile(gust, null, new Vector3(0, 0.5f, 0), data);
		// The gust's base distance of 2 carries the floatable crate from z 3 to z 5, peaking about
		// 1 high and landing at y 0.
		Steps(20);
		Assert.False(shot.gameObject.activeSelf);
		Assert.True(crate.IsInAction);
		float top = 0;
		for (int i = 0; i < 60; i++) { Steps(1); top = Mathf.Max(top, crate.WorldPosition.y); }
		Assert.InRange(top, 0.9f, 1.1f);
		Assert.Equal(5f, crate.WorldPosition.z, 2);
		Assert.Equal(0f, crate.WorldPosition.y, 2);

		shot = ProjectileFactory.Instance.GetProjectile(gust, null, new Vector3(4, 0.5f, 0), data);
		Steps(40);
		Assert.False(shot.gameObject.activeSelf);
		// The crate that cannot float stays at z 3 although the gust hits it.
		Assert.Equal(3f, rigid.WorldPosition.z, 3);
	}

	[Fact]
	public void APushTriggerFiresWhenPushedForThePushTimeFromItsSideOnly()
	{
		TestScene.Fresh();
		LevelRoom room = Room();
		GameObject lever = new GameObject("Lever");
		lever.SetActive(false);
		lever.layer = BCScene.WallLayer;
		lever.transform.SetParent(room.transform, false);
		lever.transform.position = new Vector3(2, 0.5f, 0);
		Add<BC_ColliderAABB>(lever, "_extents", new Vector3(0.5f, 0.5f, 0.5f), "_isStatic", true);
		lever.AddComponent<RoomObject>();
		// The trigger accepts pushes along +x within 90 degrees and has no targets.
		PushTrigger trigger = Add<PushTrigger>(lever, "_targets", new RoomAction[0], "_dir", Vector3.right, "_checkDir", true, "_dirAng", 90f);
		lever.SetActive(true);
		room.Activate();
		Entity hero = Make("Hero", new Vector3(2, 0, 2), 0, Pusher);
		Steps(1);

		// Walking -z into the lever from its +z side must not fire it.
		hero.SetMoveDirection(Vector3.back, true);
		Steps(60);
		Assert.False(trigger.IsFired);

		hero.MovePosition(Vector3.zero);
		hero.SetMoveDirection(Vector3.right, true);
		Steps(20);
		// From the left along +x, the trigger fires only once pushed long enough: not after 20
		// steps, but by 50, with the hero as triggerer.
		Assert.False(trigger.IsFired);
		Steps(30);
		Assert.True(trigger.IsFired);
		Assert.Same(hero, trigger.Triggerer);
	}
}
