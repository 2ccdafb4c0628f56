/*
 * Runs collision worlds through the engine and checks the results. Bodies built by the BCScene
 * helpers fall, slide and cross triggers, and the tests check their positions, velocities, logged
 * enter/stay/exit lines and contact normals after Engine.Run or Logged. Every engine test starts
 * with TestScene.Fresh and World, so no bodies or listeners carry over from an earlier test.
 * Sharing the "engine" collection keeps these tests from running alongside other engine tests. The
 * last two tests call the sweep and intersection functions directly on shapes, with contact times
 * worked out from the gap and the move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static BCScene;

[Collection("engine")]
public class CollisionWorldTests
{
	[Fact]
	public void ABodyFallsOntoTheFloorAndComesToRest()
	{
		TestScene.Fresh();
		World();
		Floor();
		// The ball's mask holds the floor's layer, but the ghost's mask holds only the wall layer,
		// so only the ball can land.
		BC_Body ball = Ball("Ball", new Vector3(0, 3, 0), 1 << FloorLayer, gravity: true);
		BC_Body ghost = Ball("Ghost", new Vector3(3, 3, 0), 1 << WallLayer, gravity: true);

		Engine.Run(3f);

		// The floor's top is at y 0, as the contact point at the origin in the solid-hit test
		// shows, so a resting centre of 0.5 is one default ball radius above it.
		Assert.Equal(0.5f, ball.transform.position.y, 3);
		Assert.Equal(Vector3.zero, ball.Velocity);
		// A body that does not collide with the floor's layer falls through it.
		Assert.True(ghost.transform.position.y < -3f);
	}

	[Fact]
	public void AMovingBodyStopsAtAWallOrSlidesAlongIt()
	{
		TestScene.Fresh();
		World();
		// The wall's face is at x 2 - 0.5 = 1.5, so a ball of radius 0.5 must stop with its centre
		// at x 1.
		Box("Wall", new Vector3(2, 0, 0), new Vector3(0.5f, 2, 10), WallLayer);
		BC_Body straight = Ball("Straight", new Vector3(0, 0, -4), 1 << WallLayer);
		BC_Body slanted = Ball("Slanted", new Vector3(0, 0, 2), 1 << WallLayer);
		// At 3 units a second for 1 second, the straight ball would reach x 3 without the wall.
		straight.Velocity = new Vector3(3, 0, 0);
		slanted.Velocity = new Vector3(3, 0, 3);

		Engine.Run(1f);

		Assert.Equal(1f, straight.transform.position.x, 3);
		Assert.Equal(Vector3.zero, straight.Velocity);
		// The slanted ball loses only its x speed against the wall and keeps the z part of (3, 0,
		// 3).
		Assert.Equal(1f, slanted.transform.position.x, 3);
		Assert.Equal(new Vector3(0, 0, 3), slanted.Velocity);
		// Sliding keeps z moving: from z 2 at 3 units a second, it passes 4.9 within the second.
		Assert.True(slanted.transform.position.z > 4.9f);

		// A body touching the wall moves away from it.
		straight.Velocity = new Vector3(-3, 0, 0);
		Engine.Run(0.5f);
		// Starting from x 1, half a second at -3 units a second ends at x -0.5, so a touching body
		// is not held against the wall.
		Assert.Equal(-0.5f, straight.transform.position.x, 1);
	}

	[Fact]
	public void ABodyPassingThroughATriggerEntersOnceStaysEachStepAndExitsOnce()
	{
		TestScene.Fresh();
		World();
		BC_ColliderAABB trigger = Box("Trigger", new Vector3(2, 0, 0), new Vector3(0.5f, 1, 1), TriggerLayer, trigger: true);
		GameObject target = new GameObject("Target");
		target.AddComponent<BC_TestColliderEvents>();
		TriggerRerouter rerouter = trigger.gameObject.AddComponent<TriggerRerouter>();
		// This points the rerouter at the target object, whose own logging listener lets rerouted
		// events be told apart by the "Target" prefix.
		TestScene.Set(rerouter, "_target", target);
		trigger.gameObject.AddComponent<BC_TestColliderEvents>();
		BC_Body ball = Ball("Ball", new Vector3(0, 0, 0), 1 << TriggerLayer);
		ball.Velocity = new Vector3(3, 0, 0);

		List<string> log = Logged(90);

		// Only the lines logged by the trigger's own listener are kept here; the target's lines
		// are checked separately below.
		List<string> own = log.Where(l => l.StartsWith("Trigger trigger")).ToList();
		Assert.Equal("Trigger trigger enter Ball", own.First());
		Assert.Equal("Trigger trigger exit Ball", own.Last());
		Assert.Single(own, "Trigger trigger enter Ball");
		Assert.Single(own, "Trigger trigger exit Ball");
		// Inside for the 2 units of overlap (box width plus the ball's diameter) at 3 units a second.
		Assert.InRange(own.Count(l => l == "Trigger trigger stay Ball"), 38, 41);
		// The rerouter hands enter and exit on to the target's listener.
		Assert.Equal(new[] { "Target trigger enter Ball", "Target trigger exit Ball" }, log.Where(l => l.StartsWith("Target")));
	}

	[Fact]
	public void AFastBodyMeetsAThinTriggerOnItsPath()
	{
		TestScene.Fresh();
		World();
		// The trigger is only 0.1 wide (half-width 0.05), and the ball is 0.2 across.
		BC_ColliderAABB trigger = Box("Trigger", new Vector3(2, 0, 0), new Vector3(0.05f, 1, 1), TriggerLayer, trigger: true);
		trigger.gameObject.AddComponent<BC_TestColliderEvents>();
		BC_Body ball = Ball("Ball", new Vector3(0.5f, 0, 0), 1 << TriggerLayer, radius: 0.1f);
		ball.Velocity = new Vector3(60, 0, 0);

		List<string> log = Logged(10);

		// Both enter and exit are expected even though the ball moves 60 units a second, which
		// depends on the ball's path being swept rather than only its end positions being tested.
		Assert.Equal(new[] { "Trigger trigger enter Ball", "Trigger trigger exit Ball" }, log.Where(l => l.StartsWith("Trigger")));
	}

	[Fact]
	public void ABodyHittingASolidGetsCollisionEnterWithTheNormalThenExitWhenItLeaves()
	{
		TestScene.Fresh();
		World();
		BC_ColliderAABB floor = Floor();
		BC_Body ball = Ball("Ball", new Vector3(0, 1, 0), 1 << FloorLayer, gravity: true);
		// With stay lines ignored, the only collision line the ball's listener writes while
		// resting is the enter line.
		TestScene.Set(ball.gameObject.AddComponent<BC_TestColliderEvents>(), "_ignoreStay", true);
		CollisionDetector detector = CollisionDetector.GetOrAdd(ball.gameObject, true);
		var ballNormals = new List<Vector3>();
		detector.OnCollided += c => ballNormals.Add(c.normal);
		var floorNormals = new List<Vector3>();
		CollisionDetector.GetOrAdd(floor.gameObject).OnCollided += c => floorNormals.Add(c.normal);

		List<string> log = Logged(60);

		// Only the first line of the logged message is compared.
		Assert.Equal("Ball collision enter Floor at (0.0, 1.0, 0.0)", log.Single(l => l.Contains("collision")).Split('\n')[0]);
		Assert.True(detector.IsColliding);
		Assert.NotEmpty(ballNormals);
		Assert.All(ballNormals, n => Assert.Equal(Vector3.up, n));
		// Each contact is reported to both sides, with opposite normals: up for the ball and down
		// for the floor.
		Assert.Equal(ballNormals.Count, floorNormals.Count);
		Assert.All(floorNormals, n => Assert.Equal(Vector3.down, n));
		// The single contact point is the origin, on the floor's top straight below the ball's
		// centre.
		Assert.Equal(Vector3.zero, detector.GetCollisions().Single().point);

		// With gravity off and an upward velocity, the ball lifts off the floor within the 10
		// logged steps.
		ball.UseGravity = false;
		ball.Velocity = Vector3.up * 2;
		log = Logged(10);

		// The expected exit line is spelled exactly as the listener logs it.
		Assert.Equal(new[] { "Ball collision ext Floor" }, log);
		Assert.False(detector.IsColliding);
	}

	/// <summary>
	/// Listener that, on its first trigger enter, removes itself and its partner from the collider
	/// it listens to; told counts how many times it was called.
	/// </summary>
	class Leaver : IBC_TriggerEnterListener
	{
		public BC_Collider from;
		public IBC_CollisionEventListener other;
		public int told;

		public void OnTriggerEnter(BC_TriggerData data)
		{
			told++;
			from.UnregisterEventListener(this);
			from.UnregisterEventListener(other);
		}
	}

	[Fact]
	public void ContactsEndWhenEitherSideGoesAndListenersMayLeaveDuringASend()
	{
		TestScene.Fresh();
		World();
		BC_ColliderAABB floor = Floor();
		// The trigger box is centred at y 0.5, so it covers the ball's starting position.
		BC_ColliderAABB trigger = Box("Trigger", new Vector3(0, 0.5f, 0), new Vector3(1, 1, 1), TriggerLayer, trigger: true);
		TestScene.Set(trigger.gameObject.AddComponent<BC_TestColliderEvents>(), "_ignoreStay", true);
		var first = new Leaver { from = trigger };
		var second = new Leaver { from = trigger, other = first };
		first.other = second;
		trigger.RegisterEventListener(first);
		trigger.RegisterEventListener(second);
		// The ball's mask holds both the floor and trigger layers, so it meets the floor and
		// starts inside the trigger.
		BC_Body ball = Ball("Ball", new Vector3(0, 0.5f, 0), (1 << FloorLayer) | (1 << TriggerLayer), gravity: true);
		TestScene.Set(ball.gameObject.AddComponent<BC_TestColliderEvents>(), "_ignoreStay", true);

		List<string> log = Logged(5);
		// The newest listener is told first; it takes the other with it.
		Assert.Equal(new[] { 0, 1 }, new[] { first.told, second.told });
		// The trigger's logging listener still receives the enter, even though the Leaver
		// listeners removed each other during the same send.
		Assert.Contains("Trigger trigger enter Ball", log);

		// Disabling the floor's collider must end the ball's contact within a single step.
		floor.enabled = false;
		log = Logged(1);
		Assert.Contains("Ball collision ext Floor", log);

		// With no steps run, the trigger's exit has to come from deactivating the ball alone.
		log = Logged(0, () => ball.gameObject.SetActive(false));
		Assert.Equal(new[] { "Trigger trigger exit Ball" }, log);
	}

	/// <summary>
	/// Creates one collider of the given type at a position and returns its shape; the object is
	/// kept inactive while it is placed and given the collider, and is activated only after that.
	/// </summary>
	static BC_Shape Shape(Type type, Vector3 position)
	{
		GameObject go = new GameObject(type.Name);
		go.SetActive(false);
		go.transform.position = position;
		BC_Collider col = (BC_Collider)go.AddComponent(type);
		go.SetActive(true);
		return col.Shape;
	}

	/// <summary>Each shape, at its default size, reaching down halfHeight below its centre.</summary>
	[Theory]
	[InlineData(typeof(BC_ColliderAABB), 1f)]
	[InlineData(typeof(BC_ColliderOBB), 0.5f)]
	[InlineData(typeof(BC_ColliderSphere), 0.5f)]
	[InlineData(typeof(BC_ColliderPoint), 0f)]
	[InlineData(typeof(BC_ColliderPlane), 0f)]
	[InlineData(typeof(BC_ColliderPrism), 0.5f)]
	[InlineData(typeof(BC_ColliderFrustum), 1f)]
	[InlineData(typeof(BC_ColliderCylinder8), 1f)]
	[InlineData(typeof(BC_ColliderCylinderN), 1f)]
	[InlineData(typeof(BC_ColliderAACylinder8), 1f)]
	[InlineData(typeof(BC_ColliderAACylinderN), 1f)]
	public void EachShapeSweepsOntoABoxAndOverlapsIt(Type type, float halfHeight)
	{
		TestScene.Fresh();
		// The shape sits at height 3 above the box's top face at y 0, since the box's centre is at
		// y -0.5 and its half-height is 0.5.
		BC_Shape shape = Shape(type, new Vector3(0.2f, 3, 0.1f));
		BC_AABB box = new BC_AABB(new Vector3(0, -0.5f, 0), new Vector3(5, 0.5f, 5));
		BC_Sweeps.SweepHit hit;
		Vector3 mtd;

		// Falling by 5: the box moves up by 5 as the shape sees it.
		Assert.True(BC_Sweeps.GenericSATSweep(shape, box, new Vector3(0, 5, 0), 1, out hit));
		// The gap to close is 3 - halfHeight. For the AABB (halfHeight 1) that gap is 2, which the
		// 5-unit move covers at t 0.4.
		Assert.Equal((3 - halfHeight) / 5, hit.t, 4);
		Assert.Equal(Vector3.down, hit.N);
		Assert.False(hit.overlap);
		// The same contact seen from the box.
		Assert.True(BC_Sweeps.GenericSATSweep(box, shape, new Vector3(0, -5, 0), 1, out hit));
		Assert.Equal((3 - halfHeight) / 5, hit.t, 4);
		Assert.Equal(Vector3.up, hit.N);
		// Too short, moving away, or only reached past tmax.
		Assert.False(BC_Sweeps.GenericSATSweep(shape, box, new Vector3(0, 1.5f, 0), 1, out hit));
		Assert.False(BC_Sweeps.GenericSATSweep(shape, box, new Vector3(0, -5, 0), 1, out hit));
		// A tmax of 0.3 is below the smallest contact time of 0.4, so the sweep reports no hit.
		Assert.False(BC_Sweeps.GenericSATSweep(shape, box, new Vector3(0, 5, 0), 0.3f, out hit));
		Assert.False(BC_Intersections.GenericSATIntersect(shape, box, out mtd));

		// Sunk 0.2 into the box: an overlap from the start, pushed out upwards.
		shape.Center = new Vector3(0.2f, halfHeight - 0.2f, 0.1f);
		Assert.True(BC_Sweeps.GenericSATSweep(shape, box, Vector3.zero, 1, out hit));
		Assert.True(hit.overlap);
		Assert.Equal(0f, hit.t);
		// The overlap's depth of 0.2 shows up as an MTD of length 0.2 along y.
		Assert.Equal(0f, Vector3.Distance(new Vector3(0, -0.2f, 0), hit.MTD), 4);
		Assert.True(BC_Intersections.GenericSATIntersect(shape, box, out mtd));
	}

	[Fact]
	public void SpheresAndPointsSweepAsSpheresAgainstEachOtherAndRoundBoxEdges()
	{
		BC_Sweeps.SweepHit hit;
		var sphere = new BC_Sphere(new Vector3(3, 0, 0), 0.5f);
		// A sphere closing on another: contact when the centres are 1 apart.
		Assert.True(BC_Sweeps.GenericSATSweep(new BC_Sphere(Vector3.zero, 0.5f), sphere, new Vector3(-4, 0, 0), 1, out hit));
		Assert.Equal(0.5f, hit.t, 4);
		Assert.Equal(Vector3.right, hit.N);
		// A point is a sphere of no radius.
		Assert.True(BC_Sweeps.GenericSATSweep(new BC_Point(Vector3.zero), sphere, new Vector3(-4, 0, 0), 1, out hit));
		// With no radius on the point, contact comes at a centre distance of 0.5, so the sphere
		// travels 2.5 of 4, giving t 0.625.
		Assert.Equal(0.625f, hit.t, 4);
		// Two points have no radius, so even reaching the same place at the very end of the move
		// (t 1) counts as no hit.
		Assert.False(BC_Sweeps.GenericSATSweep(new BC_Point(Vector3.zero), new BC_Point(Vector3.right), Vector3.left, 1, out hit));
		// A box against a sphere is swept from the sphere's side and turned back.
		Assert.True(BC_Sweeps.GenericSATSweep(new BC_AABB(Vector3.zero, Vector3.one * 0.5f), sphere, new Vector3(-4, 0, 0), 1, out hit));
		// The box's face at x 0.5 and the sphere's near side at x 2.5 are 2 apart, so t is again
		// 0.5.
		Assert.Equal(0.5f, hit.t, 4);
		Assert.Equal(Vector3.right, hit.N);
		// A sphere sliding past a box's top edge meets the rounded edge, not the face's plane.
		var box = new BC_AABB(new Vector3(0, -0.5f, 0), new Vector3(5, 0.5f, 5));
		// The box edge at x 5, y 0 meets the sphere when it is 0.4 behind and 0.3 below the centre
		// (0.4² + 0.3² = 0.5²). That takes 1.6 of the 5-unit move, giving t 0.32, where the flat
		// face's plane would have given 1.5 / 5 = 0.3.
		Assert.True(BC_Sweeps.GenericSATSweep(new BC_Sphere(new Vector3(7, 0.3f, 0), 0.5f), box, new Vector3(5, 0, 0), 1, out hit));
		Assert.Equal(0.32f, hit.t, 3);
		// The normal is that edge offset divided by the radius: (-0.4, -0.3) / 0.5.
		Assert.Equal(0f, Vector3.Distance(new Vector3(-0.8f, -0.6f, 0), hit.N), 3);
	}
}
