using UnityEngine;

/// <summary>What a level scene holds for the room tests, built in code: rooms under a level root and the objects in them.</summary>
public static class RoomScene
{
	/// <summary>The collision world and a level root with its level data.</summary>
	public static LevelRoot Level()
	{
		BCScene.World();
		GameObject level = new GameObject("Level");
		level.AddComponent<LevelData>();
		return level.AddComponent<LevelRoot>();
	}

	/// <summary>A 20 by 20 room under the root at pos, with its floor.</summary>
	public static LevelRoom Room(LevelRoot root, string name, Vector3 pos)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.transform.SetParent(root.transform, false);
		go.transform.position = pos;
		LevelRoom room = EntityScene.Add<LevelRoom>(go, "_bounds", new Bounds(new Vector3(0, 2, 0), new Vector3(20, 6, 20)));
		go.SetActive(true);
		BCScene.Box(name + "Floor", pos + new Vector3(0, -0.5f, 0), new Vector3(10, 0.5f, 10), BCScene.FloorLayer).transform.SetParent(go.transform, true);
		return room;
	}

	/// <summary>A room object in the room at pos, still asleep: add its parts, then wake it with SetActive(true).</summary>
	public static GameObject Obj(LevelRoom room, string name, Vector3 pos)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.transform.SetParent(room.transform, false);
		go.transform.position = pos;
		go.AddComponent<RoomObject>();
		return go;
	}

	/// <summary>
	/// A scene a scene door leads to: a room with the named door at pos, facing along forward, and the
	/// player's spawner, which puts the player in on the next frame.
	/// </summary>
	public static void DoorScene(string roomName, string doorName, Vector3 pos, Vector3 forward)
	{
		LevelRoom room = Room(Level(), roomName, Vector3.zero);
		GameObject door = new GameObject(doorName);
		door.transform.SetParent(room.transform, false);
		door.transform.position = pos;
		door.transform.rotation = Quaternion.LookRotation(forward);
		door.AddComponent<SceneDoor>();
		GameObject spawner = new GameObject("PlayerSpawner");
		spawner.SetActive(false);
		EntityScene.Add<PlayerSpawner>(spawner, "_playerPrefab", Resources.Load<Entity>("Player/Player"));
		spawner.SetActive(true);
	}

	/// <summary>The player, put in by a spawner at pos as the level does.</summary>
	public static Entity Player(Vector3 pos)
	{
		GameObject go = new GameObject("PlayerSpawner");
		go.SetActive(false);
		go.transform.position = pos;
		PlayerSpawner spawner = EntityScene.Add<PlayerSpawner>(go, "_playerPrefab", Resources.Load<Entity>("Player/Player"));
		go.SetActive(true);
		Engine.Step();
		return spawner.Player;
	}

	/// <summary>The main scene as the start loads it, run until its player is spawned; returns the player.</summary>
	public static Entity MainScene()
	{
		TestScene.Fresh();
		Engine.SceneLoader = Scenes.Load;
		Application.LoadLevel(Scenes.Main);
		TestScene.Steps(2);
		return Object.FindObjectOfType<PlayerSpawner>().Player;
	}
}
