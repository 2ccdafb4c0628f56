/*
 * Picks one of _strings by an applied index and shows it.
 */
using UnityEngine;

public class GuiStringIndexApplier : GuiContentApplier {
	[SerializeField]
	private string[] _strings;
	[SerializeField]
	private TextMesh _text;
	[SerializeField]
	private ConfigString _cfgText;

	private string GetString(int index) {
		// The index is clamped into range, so with 3 strings an index of 7 shows the last one and
		// -1 shows the first.
		return _strings[Mathf.Clamp(index, 0, _strings.Length-1)];
	}

	protected override bool CanMatch(object data) {
		return data is int;
	}
	protected override void DoApply(object data) {
		string aStr = GetString((int)data);
		// When both are set, the ConfigString is used and the TextMesh is left untouched.
		if (_cfgText != null) {
			_cfgText.SetString(aStr);
		} else if (_text != null) {
			_text.text = aStr;
		}
	}
}
