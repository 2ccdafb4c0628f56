using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("engine")]
public class CollisionTests
{
	const int FloorLayer = 8, WallLayer = 9, BodyLayer = 10;
	readonly ITestOutputHelper output;
	public CollisionTests(ITestOutputHelper output) { this.output = output; }

	/// <summary>A collider on a new object, as a scene holds it: fields set before the object wakes.</summary>
	static T Collider<T>(string name, Vector3 position, int layer, params object[] fields) where T : BC_Collider
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.layer = layer;
		go.transform.position = position;
		T col = go.AddComponent<T>();
		for (int i = 0; i + 1 < fields.Length; i += 2) TestScene.Set(col, (string)fields[i], fields[i + 1]);
		go.SetActive(true);
		return col;
	}

	static BC_Body Ball(string name, Vector3 position, float radius, int collidesWith, bool gravity)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.layer = BodyLayer;
		go.transform.position = position;
		BC_Body body = go.AddComponent<BC_Body>();
		TestScene.Set(body, "_useGravity", gravity);
		BC_ColliderSphere sphere = go.AddComponent<BC_ColliderSphere>();
		TestScene.Set(sphere, "_radius", radius);
		TestScene.Set(sphere, "_collidesWith", (LayerMask)collidesWith);
		go.SetActive(true);
		return body;
	}

	static BC_World World()
	{
		return new GameObject("World").AddComponent<BC_World>();
	}

	[Fact]
	public void ABodyFallsOntoTheFloorAndRests()
	{
		TestScene.Fresh();
		World();
		Collider<BC_ColliderAABB>("Floor", new Vector3(0, -0.5f, 0), FloorLayer, "_extents", new Vector3(5, 0.5f, 5), "_isStatic", true);
		BC_Body ball = Ball("Ball", new Vector3(0, 3, 0), 0.5f, 1 << FloorLayer, true);
		for (int i = 0; i < 240; i++) { Engine.Step(); if (i % 10 == 0) output.WriteLine(i + " " + ball.transform.position + " " + ball.Velocity); }
		output.WriteLine(ball.transform.position + " " + ball.Velocity);
	}
}
