/*
 * Mirrors a teleporter's availability on each update: fired while it can teleport, unfired
 * otherwise.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Triggers/Teleport Enable Trigger")]
public class TeleportEnableTrigger : RoomTrigger, IBaseUpdateable, IUpdatable
{
	void IUpdatable.UpdateObject()
	{
		if (_teleporter.CanTeleport()) {
			if (!IsFired) {
				Fire();
			}
		} else if (IsFired) {
			Unfire();
		}
	}
	
	protected override void DoActivate(LevelRoom room)
	{
		if (_teleporter == null) {
			Debug.LogError(name + " has no teleporter", this);
			// Without a teleporter the component disables itself.
			enabled = false;
			return;
		}
	}

	[SerializeField]
	Teleporting _teleporter;
}
