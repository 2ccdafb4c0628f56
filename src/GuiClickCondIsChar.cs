/*
 * Click condition that passes only in a frame where one of the listed keys went down.
 */
using UnityEngine;

public class GuiClickCondIsChar : GuiClickCondition {

	/// <summary>
	/// Letters A to Z, digits 0 to 9, period and underscore; DoCheck returns true for the first one
	/// pressed this frame.
	/// </summary>
	private static KeyCode[] CharKeys = (new KeyCode[]{KeyCode.A, KeyCode.B, KeyCode.C, KeyCode.D, KeyCode.E, KeyCode.F, KeyCode.G, KeyCode.H, KeyCode.I, KeyCode.J, KeyCode.K, KeyCode.L, KeyCode.M, KeyCode.N, KeyCode.O, KeyCode.P, KeyCode.Q, KeyCode.R, KeyCode.S, KeyCode.T, KeyCode.U, KeyCode.V, KeyCode.W, KeyCode.X, KeyCode.Y, KeyCode.Z, KeyCode.Alpha0, KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9, KeyCode.Period, KeyCode.Underscore});

	protected override bool DoCheck () {
		for (int i = 0; i < CharKeys.Length; ++i) {
			if (Input.GetKeyDown(CharKeys[i]))
				return true;
		}
		return false;
	}
}
