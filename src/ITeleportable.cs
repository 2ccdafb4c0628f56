/*
 * Declares teleport support: in and out effect overrides, a direction and position returned
 * through out parameters, and a bool-returning Teleport call.
 */
using UnityEngine;

public interface ITeleportable {
	BaseQuickEffect OverrideInEffect { get; }
	BaseQuickEffect OverrideOutEffect { get; }
	void GetTeleportVector(out Vector3 dir, out Vector3 pos);
	bool Teleport(Teleporting.Data data);
}
