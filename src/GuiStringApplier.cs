/*
 * Writes applied text to whichever of three text targets are set. It accepts plain strings, ints,
 * floats and OutString values.
 */
using UnityEngine;

public class GuiStringApplier : GuiContentApplier {
	[SerializeField]
	private TextMesh _text;
	[SerializeField]
	private BetterTextMesh _betterText;
	[SerializeField]
	private TextInterface _textInf;

	protected override bool CanMatch(object data) {
		return data is string || data is int || data is float || data is StringHolder.OutString;
	}
	protected override void DoApply(object data) {
		// An OutString is passed whole to targets that accept it, while the plain TextMesh gets
		// only its text.
		if (data is StringHolder.OutString) {
			StringHolder.OutString aData = (StringHolder.OutString)data;
			if (_text != null) {
				_text.text = aData.text;
			}
			if (_betterText != null) {
				_betterText.StringText = aData;
			}
			if (_textInf != null) {
				_textInf.StringText = aData;
			}
		} else {
			// Other accepted types are converted with ToString, so the int 42 becomes "42".
			string aStr = data.ToString();
			if (_text != null) {
				_text.text = aStr;
			}
			if (_betterText != null) {
				_betterText.Text = aStr;
			}
			if (_textInf != null) {
				_textInf.Text = aStr;
			}
		}
	}
}
