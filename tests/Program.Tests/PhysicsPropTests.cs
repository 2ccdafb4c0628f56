/*
 * Covers force areas, pushed physics props, velocity randomisers, speed-change effects, collider
 * references, layer resets and camera-to-camera point mapping. Each test starts from
 * TestScene.Fresh, and tests with moving bodies also call BCScene.World. Box, Ball and the layer
 * constants from BCScene build the colliders and bodies. Private fields are set through
 * TestScene.Set while the object is inactive, so that setup run on activation sees the test's
 * values. Engine.Step and Engine.Run advance the simulation between assertions.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static BCScene;

/// <summary>
/// The shared "engine" collection stops xUnit from running these tests in parallel with other
/// engine tests, because the scene and Time.timeScale are global.
/// </summary>
[Collection("engine")]
public class PhysicsPropTests
{
	/// <summary>
	/// Builds a 2×2×2 trigger box around position, so the area spans position ±1 on each axis. It
	/// adds a ForceArea whose mode, +x forward and magnitude are set by reflection.
	/// </summary>
	static ForceArea Area(Vector3 position, ForceArea.ForceMode mode, float magnitude)
	{
		BC_ColliderAABB box = Box("Area", position, new Vector3(2, 2, 2), TriggerLayer, trigger: true);
		ForceArea area = box.gameObject.AddComponent<ForceArea>();
		TestScene.Set(area, "_mode", mode);
		TestScene.Set(area, "_forward", Vector3.right);
		TestScene.Set(area, "_magnitude", magnitude);
		return area;
	}

	[Fact]
	public void ABodyInADirectionalForceAreaGainsVelocityAlongItEachStep()
	{
		TestScene.Fresh();
		World();
		Area(Vector3.zero, ForceArea.ForceMode.Directional, 0.5f);
		// The ball starts at x -1, on the area's left face, and its mask only lets it meet the
		// trigger layer.
		BC_Body ball = Ball("Ball", new Vector3(-1, 0, 0), 1 << TriggerLayer);

		// The first step enters the area; each step after that stays in it.
		for (int i = 0; i < 5; i++) Engine.Step();
		// The expected value is 4 × 0.5 = 2: the entering step adds nothing and each of the four
		// later steps adds the magnitude once.
		Assert.Equal(new Vector3(2, 0, 0), ball.Velocity);

		// Once its pivot is out of the area the body keeps the speed it had.
		Engine.Run(1f);
		// After a second the pivot is past the box edge at x 1, so this speed is the one it left
		// with.
		Vector3 left = ball.Velocity;
		Engine.Run(0.5f);
		// The ball must be past x 2 before the speeds are compared, so the comparison is made
		// fully outside the area.
		Assert.True(ball.transform.position.x > 2);
		Assert.Equal(left, ball.Velocity);
	}

	[Fact]
	public void RadialAndTangentialAreasPushAroundTheirCentreAndAControllerHasItsVelocityReplaced()
	{
		TestScene.Fresh();
		World();
		// The areas are 20 apart, so the 2-unit boxes never overlap and each ball feels only its
		// own area.
		Area(new Vector3(0, 0, 0), ForceArea.ForceMode.Radial, 2);
		Area(new Vector3(20, 0, 0), ForceArea.ForceMode.Tangential, 2);
		Area(new Vector3(40, 0, 0), ForceArea.ForceMode.Directional, 2);
		// This ball is 0.5 above the centre. The expected push towards the centre drops that
		// height: direction (-1,0,-1) normalised and scaled by 2 gives about (-1.414, 0, -1.414).
		BC_Body radial = Ball("Radial", new Vector3(1, 0.5f, 1), 1 << TriggerLayer);
		// This ball is 0.5 from the vertical axis, so the expected tangential speed is 2 × 0.5 =
		// 1, along -z.
		BC_Body tangential = Ball("Tangential", new Vector3(20.5f, 0, 0), 1 << TriggerLayer);
		BC_Body controlled = Ball("Controlled", new Vector3(40, 0, 0), 1 << TriggerLayer);
		controlled.gameObject.AddComponent<RigidBodyController>();
		// Its collider reaches into the area, but its pivot is outside the area's box.
		BC_Body outside = Ball("Outside", new Vector3(40, 0, 2.4f), 1 << TriggerLayer);

		// The first step enters the areas and the second applies their push once, so the expected
		// velocities are single applications.
		Engine.Step();
		Engine.Step();

		// Towards the centre, level, at the area's magnitude.
		Assert.Equal(0f, Vector3.Distance(new Vector3(-1, 0, -1).normalized * 2, radial.Velocity), 4);
		// Around the vertical axis, scaled by the distance from it.
		Assert.Equal(0f, Vector3.Distance(new Vector3(0, 0, -1), tangential.Velocity), 4);
		Engine.Step();
		// This ball has seen three steps in a magnitude-2 directional area, yet its velocity is
		// exactly (2,0,0): the push replaces a controller's velocity rather than adding to it.
		Assert.Equal(new Vector3(2, 0, 0), controlled.Velocity);
		Assert.Equal(Vector3.zero, outside.Velocity);
	}

	[Fact]
	public void APhysicsPropIsPushedByABodyInItsTriggerAndBouncesOffItsHeightCap()
	{
		TestScene.Fresh();
		World();
		// The crate is configured while inactive. It is a Rigidbody with a trigger AABB on the
		// wall layer, and its PhysicsObject has the height limit switched on.
		GameObject go = new GameObject("Crate");
		go.SetActive(false);
		go.layer = WallLayer;
		go.transform.position = new Vector3(0, 1, 0);
		Rigidbody rigid = go.AddComponent<Rigidbody>();
		TestScene.Set(go.AddComponent<BC_ColliderAABB>(), "_isTrigger", true);
		PhysicsObject prop = go.AddComponent<PhysicsObject>();
		TestScene.Set(prop, "_limitY", true);
		go.SetActive(true);
		// At 3 units a second the ball covers 1.5 in the 0.5 s run, which brings it from x -2.5
		// into the crate's trigger.
		BC_Body ball = Ball("Ball", new Vector3(-2.5f, 1, 0), 1 << WallLayer);
		ball.Velocity = new Vector3(3, 0, 0);

		Engine.Run(0.5f);
		Assert.True(rigid.velocity.x > 0);
		// The push must stay horizontal, with no vertical speed given to the crate.
		Assert.Equal(0f, rigid.velocity.y);

		// Spawned at y 1 with the default offset 2: above y 3 and rising, it is put back and falls.
		rigid.velocity = new Vector3(0, 4, 0);
		go.transform.position = new Vector3(0, 3.2f, 0);
		Engine.Step(0.05f);
		Assert.Equal(3f, go.transform.position.y);
		// The rising speed is mirrored, 4 becoming -4, rather than zeroed, and the position is
		// clamped to the cap of 3.
		Assert.Equal(-4f, rigid.velocity.y);
	}

	[Fact]
	public void AVelocityRandomiserGivesABodyOrARigidbodyAVelocityInItsRange()
	{
		TestScene.Fresh();
		var min = new Vector3(-1, 0, 2);
		var max = new Vector3(1, 2, 4);
		// Twenty objects cycle through four set-ups. i % 2 chooses whether a Rigidbody is added
		// and i % 4 < 2 chooses normalisation: i 0 has rigidbody and normalise, i 1 normalise
		// only, i 2 rigidbody only, i 3 neither.
		for (int i = 0; i < 20; i++)
		{
			GameObject go = new GameObject("Body" + i);
			go.SetActive(false);
			BC_Body body = go.AddComponent<BC_Body>();
			Rigidbody rigid = i % 2 == 0 ? go.AddComponent<Rigidbody>() : null;
			BodyVelocityRandomiser randomiser = go.AddComponent<BodyVelocityRandomiser>();
			TestScene.Set(randomiser, "_min", min);
			TestScene.Set(randomiser, "_max", max);
			TestScene.Set(randomiser, "_normalize", i % 4 < 2);
			// No engine step follows the activation, so the velocity must already be set once
			// SetActive(true) returns.
			go.SetActive(true);

			// A rigidbody takes the velocity when there is one.
			Vector3 v = rigid != null ? rigid.velocity : body.Velocity;
			if (rigid != null) Assert.Equal(Vector3.zero, body.Velocity);
			// Each axis is checked against min and max, even when normalisation is on. The vector
			// is the failure message.
			Assert.True(v.x >= min.x && v.x <= max.x && v.y >= min.y && v.y <= max.y && v.z >= min.z && v.z <= max.z, v.ToString());
		}
	}

	[Fact]
	public void ASuddenChangeOfSpeedPlaysItsEffectOncePerCooldown()
	{
		TestScene.Fresh();
		GameObject go = new GameObject("Crash");
		go.SetActive(false);
		DeltaVelEffectObject crash = go.AddComponent<DeltaVelEffectObject>();
		// Slowing down by more than 50 units a second each second.
		TestScene.Set(crash, "_range", new Range(-1000, -50));
		TestScene.Set(crash, "_effect", UpdateLoopTests.SlowMotion(0.5f, 10f, 0));
		go.SetActive(true);

		// Moving 0.1 every 0.02 s is a steady 5 units a second. The speed never changes, so
		// nothing should play yet.
		for (int i = 0; i < 10; i++)
		{
			go.transform.position += new Vector3(0.1f, 0, 0);
			Engine.Step(0.02f);
		}
		Assert.Equal(1f, Time.timeScale);
		// This step has no movement, so the speed falls 5 → 0 (-250 per second). That lies in
		// range and the slow motion sets the time scale to 0.5.
		Engine.Step(0.02f);
		Assert.Equal(0.5f, Time.timeScale, 2);

		// Speeding up again is out of range, and a second stop within the cooldown plays nothing.
		TimeScaler.Instance.StartScale(1f, 0.01f, 1);
		go.transform.position += new Vector3(0.1f, 0, 0);
		// Going from 0 to 5 is +250 per second, out of range. The stop on the next step is in
		// range but still inside the cooldown, so the scale stays 1.
		Engine.Step(0.02f);
		Engine.Step(0.02f);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void AColliderReferenceBecomesACollider()
	{
		TestScene.Fresh();
		World();
		GameObject block = new GameObject("Block");
		block.SetActive(false);
		block.layer = FloorLayer;
		// The block is configured while inactive, as a 4×1×4 AABB reference on the floor layer.
		ColliderReference reference = block.AddComponent<ColliderReference>();
		TestScene.Set(reference, "_mode", ColliderReference.Mode.AABB);
		TestScene.Set(reference, "_size", new Vector3(4, 1, 4));
		block.SetActive(true);
		GameObject plain = new GameObject("Plain");
		// This object is already active when its reference is added. With _forceUnity set it is
		// expected to end up with a Unity BoxCollider rather than a BC_Collider.
		ColliderReference unity = plain.AddComponent<ColliderReference>();
		TestScene.Set(unity, "_forceUnity", true);
		TestScene.Set(unity, "_size", new Vector3(4, 1, 4));

		var listener = new GameObject("Listener").AddComponent<CollisionDetector>();
		// RegisterColliderEvents already returns the built collider before any engine step.
		BC_Collider made = PhysicsUtility.RegisterColliderEvents(block, listener);
		Assert.Null(PhysicsUtility.GetCollider(plain));
		Engine.Step();

		BC_ColliderAABB box = Assert.IsType<BC_ColliderAABB>(made);
		// The extents are half the size: (4,1,4) becomes (2,0.5,2). The Unity BoxCollider in the
		// check below keeps the full size.
		Assert.Equal(new Vector3(2, 0.5f, 2), box.Extents);
		Assert.True(box.IsStatic);
		// The reference component is removed once the collider has replaced it.
		Assert.Null(block.GetComponent<ColliderReference>());
		Assert.Same(box, PhysicsUtility.GetCollider(block));
		Assert.Equal(new Vector3(4, 1, 4), plain.GetComponent<BoxCollider>().size);

		// It is solid: a body falls onto its top and the listener hears of it.
		BC_Body ball = Ball("Ball", new Vector3(0, 3, 0), 1 << FloorLayer, gravity: true);
		Engine.Run(2f);
		// The block's top is at y 0.5 (centre 0, extent 0.5), and the falling ball is expected to
		// come to rest with its position at y 1.
		Assert.Equal(1f, ball.transform.position.y, 3);
		Assert.True(listener.IsColliding);
	}

	[Fact]
	public void AnIgnoredLayerComesBackOnlyOnceTheColliderHasLeftIt()
	{
		TestScene.Fresh();
		World();
		Box("Wall", new Vector3(3, 0, 0), Vector3.one, WallLayer);
		// The ball is placed inside the unit wall at x 3, which spans x 2.5 to 3.5, and it
		// collides with both the floor and wall layers.
		BC_Body ball = Ball("Ball", new Vector3(3, 0, 0), (1 << FloorLayer) | (1 << WallLayer));
		BC_Collider col = ball.GetComponent<BC_Collider>();
		Engine.Step();

		var helper = new CollisionResetHelper(col, Vector3.zero);
		helper.SetIgnoreLayer(1 << WallLayer);
		// SetIgnoreLayer clears the wall bit at once.
		Assert.Equal(1 << FloorLayer, col.CollidesLayer);
		helper.ResetLayer();
		Engine.Step();
		// The ball still overlaps the wall, so the requested reset is held back and the wall bit
		// stays off after a step.
		Assert.Equal(1 << FloorLayer, col.CollidesLayer);

		ball.transform.position = new Vector3(6, 0, 0);
		// At x 6 the ball is clear of the wall, so the pending reset is applied on this step and
		// both bits return.
		Engine.Step();
		Assert.Equal((1 << FloorLayer) | (1 << WallLayer), col.CollidesLayer);

		helper.SetIgnoreLayer(1 << FloorLayer);
		// Passing true restores the mask at once, without waiting for a step or for the collider
		// to leave.
		helper.ResetLayer(true);
		Assert.Equal((1 << FloorLayer) | (1 << WallLayer), col.CollidesLayer);
	}

	[Fact]
	public void ACoordinateTransformerMapsAPointSeenByOneCameraToTheOther()
	{
		TestScene.Fresh();
		Camera from = new GameObject("World").AddComponent<Camera>();
		Camera to = new GameObject("Hud").AddComponent<Camera>();
		// The second camera is shifted 10 along x.
		to.transform.position = new Vector3(10, 0, 0);
		GameObject go = new GameObject("Mapper");
		go.SetActive(false);
		CoordinateTransformer mapper = go.AddComponent<CoordinateTransformer>();
		TestScene.Set(mapper, "_from", from);
		TestScene.Set(mapper, "_to", to);
		go.SetActive(true);

		// The transformer is found by the name of its GameObject. A point at (1,2,5) for the first
		// camera lands at the same view position for the second: (11,2,5).
		Vector3 p = CoordinateTransformer.TransformWorldPos("Mapper", new Vector3(1, 2, 5));
		Assert.Equal(0f, Vector3.Distance(new Vector3(11, 2, 5), p), 3);
		Vector3 vp = CoordinateTransformer.ToViewport("Mapper", new Vector3(0, 0, 5));
		Assert.Equal(0f, Vector3.Distance(new Vector3(0, 0, 9), vp), 3);
	}
}
