/*
 * Formats an applied float and writes the text to whichever text components are set.
 */
using UnityEngine;

public class GuiFloatStringApplier : GuiContentApplier {
	[SerializeField]
	private TextMesh _mesh;
	[SerializeField]
	private BetterTextMesh _betterMesh;
	[SerializeField]
	private string _format;
	[SerializeField]
	private bool _timeFormat;

	private string Convert(float v) {
		// _timeFormat hands formatting to StringUtility. Otherwise this is a standard numeric
		// format, so "F2" turns 3.14159 into "3.14".
		if (_timeFormat) {
			return StringUtility.ConvertToTime(v, _format);
		} else {
			return v.ToString(_format);
		}
	}
	protected override bool CanMatch(object data) {
		return data is float;
	}
	protected override void DoApply(object data) {
		string s = Convert((float)data);
		if (_mesh != null) {
			_mesh.text = s;
		}
		if (_betterMesh != null) {
			_betterMesh.Text = s;
		}
	}
}
