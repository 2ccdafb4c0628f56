using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>What a level scene holds for the collision world: the world, static colliders and bodies.</summary>
public static class BCScene
{
	public const int FloorLayer = 8, WallLayer = 9, BodyLayer = 10, TriggerLayer = 11;

	public static BC_World World()
	{
		return new GameObject("World").AddComponent<BC_World>();
	}

	/// <summary>A collider on a new object, its fields set before the object wakes, as a scene file does.</summary>
	public static T Collider<T>(string name, Vector3 position, int layer, params object[] fields) where T : BC_Collider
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

	public static BC_ColliderAABB Box(string name, Vector3 position, Vector3 extents, int layer, bool trigger = false)
	{
		return Collider<BC_ColliderAABB>(name, position, layer, "_extents", extents, "_isStatic", true, "_isTrigger", trigger);
	}

	/// <summary>The floor: a static box whose top is at y = 0.</summary>
	public static BC_ColliderAABB Floor()
	{
		return Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(10, 0.5f, 10), FloorLayer);
	}

	/// <summary>A body with a sphere collider that collides with the given layers.</summary>
	public static BC_Body Ball(string name, Vector3 position, int collidesWith, bool gravity = false, float radius = 0.5f)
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

	/// <summary>Does what is asked, then runs frames, collecting what the game logs meanwhile.</summary>
	public static List<string> Logged(int frames, Action first = null)
	{
		List<string> lines = new List<string>();
		Action<LogType, string> old = Debug.Output;
		Debug.Output = (type, text) => lines.Add(text);
		try
		{
			if (first != null) first();
			for (int i = 0; i < frames; i++) Engine.Step();
		}
		finally { Debug.Output = old; }
		return lines;
	}
}
