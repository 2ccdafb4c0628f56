/*
 * Shows a string content value on a ConfigString, or on a TextMesh when none is set, after
 * replacing it through the first matching entry in _values.
 */
using UnityEngine;

public class GuiStringMatchApplier : GuiContentApplier
{
	[System.Serializable]
	public class Match {
		public string value;
		public string result;
	};
	[SerializeField]
	private Match[] _values;


	[SerializeField]
	private TextMesh _text;
	[SerializeField]
	private ConfigString _cfgText;

	private string GetString(string input) {
		for (int i = 0; i < _values.Length; ++i) {
			if (_values[i].value == input)
				return _values[i].result;
		}
		// Strings with no match pass through unchanged.
		return input;
	}

	protected override bool CanMatch (object data) {
		return (data is string);
	}
	protected override void DoApply (object data) {
		string cont = GetString ((string)data);
		if (_cfgText != null) {
			_cfgText.SetString(cont);
		} else if (_text != null) {
			_text.text = cont;
		}
	}
}
