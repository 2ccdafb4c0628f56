/*
 * Connects a HUD health meter to an entity found by tag name while enabled and stops it on
 * disable. If the entity or current HUD is missing at enable, nothing connects until the next
 * enable.
 */
using UnityEngine;

public class HealthMeterConnector : MonoBehaviour {
	[SerializeField]
	string _entityTag;
	[SerializeField]
	string _meterId;

	EntityHUD.HealthMeterTag meterTag = null;

	void OnEnable () {
		if (meterTag == null) {
			Entity ent = EntityTag.GetEntityByName (_entityTag);
			if (ent != null) {
				EntityHUD hud = EntityHUD.GetCurrentHUD ();
				if (hud != null) {
					meterTag = hud.ConnectHealthMeter (ent, _meterId);
				}
			}
		}
	}

	void OnDisable () {
		
		if (meterTag != null) {
			meterTag.Stop ();
			meterTag = null;
		}
	}
}
