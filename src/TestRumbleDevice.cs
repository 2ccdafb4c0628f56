/*
 * A rumble device that only logs its requests and stops. Its static Create matches the factory
 * method that RumbleController looks up by name.
 */
using UnityEngine;

public class TestRumbleDevice : RumbleController.IRumbleDevice {
	void RumbleController.IRumbleDevice.SetRumble (RumbleController.RumbleData data)
	{
		Debug.Log("Rumble rumble at " + data.pos + " * " + data.magnitude);
	}

	void RumbleController.IRumbleDevice.Stop ()
	{
		Debug.Log("Stop rumble");
	}

	public static RumbleController.IRumbleDevice Create() {
		return new TestRumbleDevice();
	}
}
