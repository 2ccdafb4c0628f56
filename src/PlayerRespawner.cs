using UnityEngine;

/// <summary>
/// The point in the level where the player comes back: at first the respawner's own position and
/// facing, then whatever the last UpdateSpawnPoint set (a door given there gives its own point).
/// The respawner enabled last is the active one. A respawn is refused while a PlayerRespawnInhibit
/// holds it back.
/// </summary>
public class PlayerRespawner : MonoBehaviour
{
	private static PlayerRespawner activeInstance;

	private bool hasSpawnPoint;
	private Vector3 spawnPos;
	private Vector3 spawnDir;

	public static PlayerRespawner GetActiveInstance()
	{
		return activeInstance;
	}

	void OnEnable()
	{
		activeInstance = this;
	}

	void OnDisable()
	{
		if (activeInstance == this)
			activeInstance = null;
	}

	public void UpdateSpawnPoint(Vector3 pos, Vector3 dir, SceneDoor door)
	{
		if (door != null)
		{
			pos = door.transform.position;
			dir = door.transform.forward;
		}
		hasSpawnPoint = true;
		spawnPos = pos;
		spawnDir = dir;
	}

	/// <summary>
	/// Puts the spawned player at the respawn point now, facing its way.
	/// </summary>
	public void ForceRespawn()
	{
		if (PlayerRespawnInhibit.IsInhibited)
			return;
		PlayerSpawner spawner = FindObjectOfType<PlayerSpawner>();
		Entity player = spawner != null ? spawner.Player : null;
		if (player == null)
			return;
		player.MovePosition(hasSpawnPoint ? spawnPos : transform.position);
		player.TurnTo(hasSpawnPoint ? spawnDir : transform.forward, 0);
	}
}
