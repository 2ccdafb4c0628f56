/*
 * Declares pushing a RumbleController.RumbleData value together with an object tag.
 */
using UnityEngine;

public interface IRumbleController {
	void PushRumbleData(RumbleController.RumbleData data, object tag);
}
