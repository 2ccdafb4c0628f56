/*
 * Declares held, pressed and released queries for KeyCode keys and named buttons, plus a float
 * value for each named axis.
 */
using UnityEngine;

public interface IMappedInput {
	bool GetKey(KeyCode key);
	bool GetButton(string button);

	bool GetKeyDown(KeyCode key);
	bool GetButtonDown(string button);

	bool GetKeyUp(KeyCode key);
	bool GetButtonUp(string button);

	float GetAxisValue(string axis);
}
