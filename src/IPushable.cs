/*
 * Declares a push target Component, a check of whether a Pushable.PushData can apply, and a
 * bool-returning handler for it.
 */
using UnityEngine;

public interface IPushable {
	Component PushTarget { get; }
	bool CanBePushed(Pushable.PushData data);
	bool HandlePush(Pushable.PushData data);
}
