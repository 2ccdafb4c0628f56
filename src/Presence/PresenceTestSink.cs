/*
 * Presence sink that only logs each change to the console, with the tag name and its resolved
 * text.
 */
using UnityEngine;

namespace Presence {
public class PresenceTestSink : PresenceListener.IPresenceSink {
	public static PresenceListener.IPresenceSink Create() {
		return new PresenceTestSink();
	}

	void PresenceListener.IPresenceSink.SetPresence(PresenceId id, PresenceData data) {
		if(id == null)
			Debug.Log("Got no presence yo");
		else
			Debug.Log("Current presence tag: " + id.name + " -> " + data.GetRealTagString(id));
	}
}
}
