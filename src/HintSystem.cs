/*
 * Central hint stack. Callers push hint data with a priority and keep the returned tag; releasing
 * the tag removes that entry. The list stays ordered by ascending priority, and the current hint
 * is the last entry. Instance creates the system object on first access, while WeakInstance only
 * returns one that already exists.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class HintSystem : MonoBehaviour {
	public static HintSystem Instance {
		get {
			if (instance == null) {
				instance = SystemRoot.FindOrMakeSystemObject<HintSystem>("HintSystem", true);
			}
			return instance;
		}
	}

	public static HintSystem WeakInstance {
		get {
			return instance;
		}
	}

	[Serializable]
	public class HintData {
		[SerializeField]
		string _string;
		public string String {
			get {
				return _string;
			}
		}
	}

	private static HintSystem instance = null;

	public class HintTag {
		HintSystem owner;
		public HintTag (HintSystem owner) {
			this.owner = owner;
		}

		public void Release () {
			var tmp = owner;
			// Clearing owner before popping means a second Release finds no owner and does
			// nothing.
			owner = null;
			if (tmp != null) {
				tmp.PopHint (this);
			}
		}
	}
	private struct HintConn {
		public int prio;
		public HintData data;
		public HintTag tag;

		public HintConn (int prio, HintData data, HintTag tag) {
			this.prio = prio;
			this.data = data;
			this.tag = tag;
		}
	}

	private List<HintConn> currentHints = new List<HintConn>();

	public HintTag PushHint (int prio, HintData data) {
		HintTag tag = new HintTag (this);
		HintConn conn = new HintConn (prio, data, tag);
		for (int i = 0; i < currentHints.Count; ++i) {
			// New hints go before the first entry of equal or higher priority, so among equals the
			// earliest pushed stays current. For example, [1,3] plus a new 3 gives [1,3new,3old].
			if (currentHints [i].prio >= prio) {
				currentHints.Insert (i, conn);
				return tag;
			}
		}
		currentHints.Add (conn);
		return tag;
	}

	private void PopHint (HintTag tag) {
		for (int i = currentHints.Count - 1; i >= 0; --i) {
			if (currentHints [i].tag == tag) {
				currentHints.RemoveAt (i);
				break;
			}
		}
	}

	public HintData GetCurrentHint () {
		if (currentHints.Count > 0) {
			return currentHints [currentHints.Count - 1].data;
		}
		return null;
	}


}
