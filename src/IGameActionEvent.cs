/*
 * Declares a single event fired at a world position given as a Vector3.
 */
using UnityEngine;

public interface IGameActionEvent {
	void Fire(Vector3 pos);
}
