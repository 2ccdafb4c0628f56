using UnityEngine;

/// <summary>
/// The point in the level where the player comes back: the respawner's own position and facing.
/// The respawner enabled last is the active one. A respawn is refused while a PlayerRespawnInhibit
/// holds it back.
/// </summary>
public class PlayerRespawner : MonoBehaviour
{
	private static PlayerRespawner activeInstance;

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
		player.MovePosition(transform.position);
		player.TurnTo(transform.forward, 0);
	}
}
