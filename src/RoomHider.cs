/*
 * Fits this transform to the bounds of the nearest LevelRoom above it, once on Awake, in edit mode
 * as well as play mode.
 */
using UnityEngine;

/// <summary>
/// Places this transform to the dimensions of it's owner room.
/// </summary>
[ExecuteInEditMode]
public class RoomHider : MonoBehaviour {
	private LevelRoom ownerRoom;
	private LevelRoom OwnerRoom {
		get {
			if (ownerRoom == null) {
				ownerRoom = TransformUtility.FindInParents<LevelRoom>(transform);
			}
			return ownerRoom;
		}
	}

	private void UpdateSize() {
		var owner = this.OwnerRoom;
		if (owner != null) {
			var b = owner.Bounds;
			transform.position = b.center;

			// The world-space size is converted to local axes; taking absolute values keeps the
			// scale positive when rotation flips an axis's sign.
			var localSize = transform.InverseTransformDirection(b.size);
			transform.localScale = new Vector3(Mathf.Abs(localSize.x), Mathf.Abs(localSize.y), Mathf.Abs(localSize.z));
		}
	}

	private void Awake() {
		this.UpdateSize();
	}
}
