/*
 * Collects rumble requests during a frame, sums them in Update and sends the total to a platform
 * rumble device. It stops the device on the first frame with no requests. Instance builds the
 * controller lazily and falls back to a controller that ignores requests when no device is found.
 */
using UnityEngine;
using System.Collections.Generic;

public class RumbleController : MonoBehaviour, IRumbleController {

	public struct RumbleData {

		public Vector2 pos;
		public float magnitude;

		public RumbleData (Vector2 dir, float magnitude)
		{
			this.pos = dir;
			this.magnitude = magnitude;
		}
	}
	
	public interface IRumbleDevice {
		void SetRumble(RumbleData data);
		void Stop();
	}

	private class DummyController : IRumbleController {
		void IRumbleController.PushRumbleData (RumbleData data, object tag)
		{
			//Do nothing
		}
	}

	private struct AddedData {
		public object tag;
		public RumbleData data;

		public AddedData (object tag, RumbleData data)
		{
			this.tag = tag;
			this.data = data;
		}
	}

	private IRumbleDevice currentDevice;
	private List<AddedData> newData = new List<AddedData>();

	void IRumbleController.PushRumbleData (RumbleData data, object tag)
	{
		// Re-enabling makes Update run again; Update turns the component off after an empty frame.
		enabled = true;
		// A non-null tag replaces that tag's earlier entry from the same frame, compared by
		// reference; null-tagged pushes always add a new entry.
		if (tag != null) {
			for (int i = newData.Count - 1; i >= 0 ; i--) {
				AddedData d = newData[i];
				if (d.tag == tag) {
					d.data = data;
					newData[i] = d;
					return;
				}
			}
		}
		newData.Add(new AddedData(tag, data));
	}

	public static RumbleData GenerateData(AnimationCurve xCurve, AnimationCurve yCurve, AnimationCurve scaleCurve, float t) {
		float xVal = xCurve.Evaluate(t);
		float yVal = yCurve.Evaluate(t);
		float scale = scaleCurve.Evaluate(t);
		
		return new RumbleData(new Vector2(xVal, yVal), scale);
	}
	
	private static IRumbleDevice GetDevice() {
		// Looks up a device through the platform's RumbleDeviceName and a method named Create;
		// TestRumbleDevice.Create has that form.
		return Utility.CallCreateMethod<IRumbleDevice>(PlatformInfo.Current.RumbleDeviceName, "Create");
	}

	private void Init(IRumbleDevice device) {
		currentDevice = device;
	}

	private void Update() {
		if (newData.Count > 0) {
			if (currentDevice != null) {
				RumbleData rumbleData = new RumbleData();
				// Example: pushes of (1,0) with 0.5 and (0,1) with 0.3 send pos (1,1) with
				// magnitude 0.8.
				for (int i = 0; i < newData.Count; i++) {
					RumbleData currRumbleData = newData[i].data;
					rumbleData.pos += currRumbleData.pos;
					rumbleData.magnitude += currRumbleData.magnitude;
				}
				currentDevice.SetRumble(rumbleData);
			}
			// Cleared even without a device, so requests never pile up.
			newData.Clear();
		} else if (enabled) {
			enabled = false;
			if (currentDevice != null) {
				currentDevice.Stop();
			}
		}
	}

	private static IRumbleController instance;

	public static IRumbleController Instance {
		get {
			if (instance == null) {
				IRumbleDevice dev = GetDevice();
				if (dev != null) {
					RumbleController o = SystemRoot.FindOrMakeSystemObject<RumbleController>("Rumble");
					o.Init(dev);
					instance = o;
				} else {
					instance = new DummyController();
				}
			}
			return instance;
		}
	}
}
