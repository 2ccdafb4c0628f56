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
		BC_Body ball = Ball("Ball", new Vector3(0, 3, 0), 1 << FloorLayer, gravity: true);
		BC_Body ghost = Ball("Ghost", new Vector3(3, 3, 0), 1 << WallLayer, gravity: true);

		Engine.Run(3f);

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
		Box("Wall", new Vector3(2, 0, 0), new Vector3(0.5f, 2, 10), WallLayer);
		BC_Body straight = Ball("Straight", new Vector3(0, 0, -4), 1 << WallLayer);
		BC_Body slanted = Ball("Slanted", new Vector3(0, 0, 2), 1 << WallLayer);
		straight.Velocity = new Vector3(3, 0, 0);
		slanted.Velocity = new Vector3(3, 0, 3);

		Engine.Run(1f);

		Assert.Equal(1f, straight.transform.position.x, 3);
		Assert.Equal(Vector3.zero, straight.Velocity);
		Assert.Equal(1f, slanted.transform.position.x, 3);
		Assert.Equal(new Vector3(0, 0, 3), slanted.Velocity);
		Assert.True(slanted.transform.position.z > 4.9f);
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
		TestScene.Set(rerouter, "_target", target);
		trigger.gameObject.AddComponent<BC_TestColliderEvents>();
		BC_Body ball = Ball("Ball", new Vector3(0, 0, 0), 1 << TriggerLayer);
		ball.Velocity = new Vector3(3, 0, 0);

		List<string> log = Logged(90);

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
		BC_ColliderAABB trigger = Box("Trigger", new Vector3(2, 0, 0), new Vector3(0.05f, 1, 1), TriggerLayer, trigger: true);
		trigger.gameObject.AddComponent<BC_TestColliderEvents>();
		BC_Body ball = Ball("Ball", new Vector3(0.5f, 0, 0), 1 << TriggerLayer, radius: 0.1f);
		ball.Velocity = new Vector3(60, 0, 0);

		List<string> log = Logged(10);

		Assert.Equal(new[] { "Trigger trigger enter Ball", "Trigger trigger exit Ball" }, log.Where(l => l.StartsWith("Trigger")));
	}
}
