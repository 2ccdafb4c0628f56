using UnityEngine;

/// <summary>
/// A way into a scene: a door is a named place where the player arrives. StartLoad saves, covers
/// the screen with the fade and then loads the scene through the engine; once the player is
/// spawned there, it is put at the door of that name, or at the given position when no door is
/// named.
/// </summary>
public class SceneDoor : MonoBehaviour
{
	public static void StartLoad(string scene, string doorName, FadeEffectData fade, SaverOwner saver, Vector3? pos = null)
	{
		if (saver != null)
		{
			saver.SaveLocal(false, false);
		}

		PlayerSpawner.RegisterSpawnListener((Entity player, GameObject camera, PlayerController cont) =>
		{
			PlacePlayer(player, doorName, pos);
		});

		if (fade != null)
		{
			OverlayFader.StartFade(fade, true, () => Application.LoadLevel(scene), null);
		}
		else
		{
			Application.LoadLevel(scene);
		}
	}

	private static SceneDoor FindDoor(string doorName)
	{
		SceneDoor[] doors = FindObjectsOfType<SceneDoor>();
		for (int i = 0; i < doors.Length; i++)
		{
			if (doors[i].name == doorName)
			{
				return doors[i];
			}
		}
		return null;
	}

	private static void PlacePlayer(Entity player, string doorName, Vector3? pos)
	{
		if (!string.IsNullOrEmpty(doorName))
		{
			SceneDoor door = FindDoor(doorName);
			if (door != null)
			{
				player.MovePosition(door.transform.position);
				player.TurnTo(door.transform.forward, 0);
				return;
			}
		}
		if (pos != null)
		{
			player.MovePosition(pos.Value);
		}
	}
}
