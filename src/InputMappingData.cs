/*
 * Serialized asset that maps each InputButton to its ButtonData through a dictionary built on
 * first lookup.
 */
using System.Collections.Generic;
using UnityEngine;



[PersistentScriptableObject]
public class InputMappingData : ScriptableObject {
	[SerializeField]
	Data[] _data;

	/// <summary>
	/// Built once, so edits to _data after the first lookup are not seen.
	/// </summary>
	Dictionary<InputButton, Data> savedLookup = null;

	Dictionary<InputButton, Data> GetLookup() {
		if (savedLookup == null) {
			savedLookup = new Dictionary<InputButton, Data>(_data.Length);
			for (int a = 0; a < _data.Length; a++) {
				var d = _data[a];
				// Entries with a null button are skipped; for duplicate buttons, the later entry
				// wins.
				if (d.button != null) savedLookup[d.button] = d;
			}
		}
		return savedLookup;
	}

	public InputButton.ButtonData GetDataForButton(InputButton button) {
		var lookup = GetLookup();
		Data d;
		// Returns null for an unmapped button.
		return lookup.TryGetValue(button, out d) ? d.data : null;
	}

	[System.Serializable]
	public class Data {
		public InputButton button;
		public InputButton.ButtonData data;
	}
}
