/*
 * Health meter contract: setting max defaults to instant, setting health defaults to animated.
 */
using UnityEngine;

public abstract class HealthMeterBase : OverlayWindow
{
	public abstract void SetMaxHealth(float hp, bool instant = true);
	public abstract void SetHealth(float hp, bool instant = false);
}
