/*
 * Keeps a hint pushed while this object is enabled. Any earlier tag is released before pushing
 * again, so re-enabling leaves no duplicates.
 */
using UnityEngine;

public class HintActivator : MonoBehaviour {
	[SerializeField]
	int _prio;

	[SerializeField]
	HintSystem.HintData _data;

	HintSystem.HintTag hintTag = null;

	void OnEnable () {
		if (hintTag != null) {
			hintTag.Release ();
		}
		hintTag = HintSystem.Instance.PushHint (_prio, _data);
	}

	void OnDisable () {
		if (hintTag != null) {
			hintTag.Release ();
			hintTag = null;
		}
	}
}
