/*
 * Pushes a presence tag at a set priority while enabled, stopping it on destroy and, unless turned
 * off, on disable.
 */
using UnityEngine;

public class PresenceActivator : MonoBehaviour {
	[SerializeField] PresenceId _tag;
	[SerializeField] bool _clearOnDisable = true;
	[SerializeField] int _prio;
	PresenceListener.Tag presTag;

	void ClearTag() {
		if(presTag != null) {
			PresenceListener.Tag t = presTag;
			// Cleared before Stop so a repeated call finds nothing.
			presTag = null;
			t.Stop();
		}
	}

	void OnEnable() {
		if(presTag == null)
			presTag = PresenceListener.Instance.PushPresence(_tag, _prio);
	}
	void OnDisable() {
		if(_clearOnDisable)
			ClearTag();
	}
	void OnDestroy() {
		ClearTag();
	}
}
