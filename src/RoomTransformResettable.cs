/*
 * Records the local position, scale and rotation at enable and restores them on each room
 * activation. The empty spawned-activation override leaves spawned objects where they are.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Transform resettable")]
public class RoomTransformResettable : RoomObjectComponent
{
	private Vector3 pos;
	private Vector3 scale;
	private Quaternion rot;
	
	protected override void DoEnable(RoomObject owner)
	{
		pos = transform.localPosition;
		scale = transform.localScale;
		rot = transform.localRotation;
	}
	
	protected override void DoActivate(LevelRoom room)
	{
		transform.localPosition = pos;
		transform.localScale = scale;
		transform.localRotation = rot;
	}
	
	protected override void DoActivateSpawned(LevelRoom room)
	{
		
	}
}
