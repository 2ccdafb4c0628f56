/*
 * Writes an applied string into a ConfigString, either as the whole string or as one named
 * variable.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuiConfigStringApplier : GuiContentApplier {
	[SerializeField]
	private ConfigString _string;
	[SerializeField]
	private string _asVar;

	protected override bool CanMatch(object data) {
		return data is string;
	}
	protected override void DoApply(object data) {
		// With _asVar set, the data becomes a single variable of that name, passed as a one-entry
		// dictionary. Otherwise it replaces the whole string.
		if (!string.IsNullOrEmpty(_asVar)) {
			Dictionary<string, string> nvars = new Dictionary<string, string>(1);
			nvars[_asVar] = (string)data;
			_string.SetVars(nvars);
		} else {
			_string.SetString((string)data);
		}
	}
}
