/*
 * Moves the player's respawn point to this object's position and facing, together with _door, on
 * activation or on any fire, fast ones included. When no respawner is assigned, the Respawner
 * property searches the scene on first use and keeps the one it finds. If none is found, the
 * change is skipped.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Change respawner observer")]
public class ChangeRespawnerEventObserver : RoomEventObserver
{
// Exposed Member Fields

	[SerializeField] PlayerRespawner _respawner;
	[SerializeField] SceneDoor _door;

// Private Methods

	private PlayerRespawner Respawner { get {
		if (_respawner == null)
			_respawner = FindObjectOfType<PlayerRespawner>();
		return _respawner;
	} }

	private void DoChange()
	{
		PlayerRespawner respawner = Respawner;
		if (respawner != null)
			respawner.UpdateSpawnPoint(transform.position, transform.forward, _door);
	}

// RoomEventObserver Methods

	protected override void OnActivate(bool activate) { if (activate) DoChange(); }
	protected override void OnFire(bool fast) { DoChange(); }
}
