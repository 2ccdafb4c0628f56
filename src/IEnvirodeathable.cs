/*
 * Declares a Component death target and a bool-returning handler for Envirodeathable.DeathData.
 */
using UnityEngine;

public interface IEnvirodeathable {
	Component DeathTarget { get; }
	bool HandleDeath(Envirodeathable.DeathData data);
}
