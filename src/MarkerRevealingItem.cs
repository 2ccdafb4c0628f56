/*
 * Writes a marker entry to the local markers save section when the item is applied.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Item/Comps/Marker revealing item")]
public class MarkerRevealingItem : ItemComponent {
	[SerializeField]
	SaverOwner _saver;
	[SerializeField]
	SaveVarCounter _varCtx;
	[SerializeField]
	string _marker;

	[SerializeField]
	string _markerValue;
	[SerializeField]
	string _markerAlt;

	[SerializeField]
	bool _overwrite = true;

	string GetVarName () {
		// With a counter set, the name is the counter's free item for the current level; otherwise
		// the fixed marker name is used.
		if (_varCtx != null) {
			return _varCtx.GetFreeItem (Application.loadedLevelName);
		} else {
			return _marker;
		}
	}

	protected override void DoApply (Entity toEntity, bool fast) {
		var saver = _saver.GetSaver ("/local/markers");
		var name = GetVarName ();
		// An empty name is still saved when _overwrite is set.
		if (!string.IsNullOrEmpty (name) || _overwrite) {
			string val;
			// The value defaults to the name and gets the alt suffix after a dot. For example,
			// name m1 with alt b gives m1.b.
			if (string.IsNullOrEmpty (_markerValue)) {
				val = name;
			} else {
				val = _markerValue;
			}
			if (!string.IsNullOrEmpty (_markerAlt)) {
				val = val + '.' + _markerAlt;
			}
			saver.SaveData (name, val);
		} else {
			Debug.LogWarning (base.name + " got no marker var", this);
		}
	}
}
