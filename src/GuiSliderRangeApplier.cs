/*
 * Applies a Range value as the slider's range, and does nothing when no slider is set.
 */
using UnityEngine;

public class GuiSliderRangeApplier : GuiContentApplier {
	[SerializeField]
	private GuiSlidable _slider;

	protected override bool CanMatch(object data) {
		return data is Range;
	}
	protected override void DoApply(object data) {
		if (_slider != null) {
			_slider.Range = (Range)data;
		}
	}
}
