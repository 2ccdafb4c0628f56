/*
 * Each SendClick flips the stored bool and raises its change events.
 */
using UnityEngine;

public class GuiSwitchable : GuiBoolChangeObject
{
	public void SendClick() {
		SetValue (!Value, true);
	}
}
