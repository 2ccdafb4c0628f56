using UnityEngine;

/// <summary>
/// Keeps the camera's followed point inside the room the player is in; CancelConstrain(true)
/// lets it go anywhere until constraining is turned back on.
/// </summary>
public class LevelCamera : CameraBehaviour
{
	private bool cancelConstrain;

	public void CancelConstrain(bool cancel)
	{
		cancelConstrain = cancel;
	}

	/// <summary>
	/// The target moved onto the room's box on the ground plane; the height is kept.
	/// </summary>
	public override Vector3 GetConstrainedPos(LevelRoom forRoom, Vector3 target)
	{
		if (cancelConstrain || forRoom == null)
		{
			return target;
		}
		Bounds b = forRoom.Bounds;
		target.x = Mathf.Clamp(target.x, b.min.x, b.max.x);
		target.z = Mathf.Clamp(target.z, b.min.z, b.max.z);
		return target;
	}
}
