/*
 * Sets the input icon from either an InputButton or a KeyCode.
 */
using UnityEngine;

public class GuiKeyApplier : GuiContentApplier {
	[SerializeField]
	private InputOverlayConnection _icon;

	protected override bool CanMatch(object data) {
		return data is KeyCode || data is InputButton;
	}
	
	protected override void DoApply(object data) {
		// "as" yields null for a boxed KeyCode, so that case falls through to the cast in the else
		// branch.
		InputButton button = data as InputButton;
		if (button != null) {
			_icon.SetButton(button);
		} else {
			_icon.SetKey((KeyCode)data);
		}
	}
}
