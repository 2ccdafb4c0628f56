/*
 * Activates or deactivates _hideObj depending on whether a float lies in _range. The float comes
 * as applied content or from a linked GuiFloatChangeObject, and applied values are written back to
 * that object.
 */
using UnityEngine;

public class GuiFloatHiderApplier : GuiContentApplier {
	[SerializeField]
	private GameObject _hideObj;
	[SerializeField]
	private Range _range;
	[SerializeField]
	private GuiFloatChangeObject _value;
	[SerializeField]
	private bool _hideInRange = true;
	
	void Awake() {
		if (_value != null) {
			_value.OnFloatChange += ValueChanged;
			ShowObject(_value.Value);
		}
	}
	void OnDestroy() {
		if (_value != null) {
			_value.OnFloatChange -= ValueChanged;
		}
	}

	protected override bool CanMatch(object data) {
		return data is float;
	}
	protected override void DoApply(object data) {
		float floatData = (float)data;
		ShowObject(floatData);
		if (_value != null) {
			_value.SetValue(floatData, false);
		}
	}
	private void ShowObject(float v) {
		// Both ends are inclusive. Example with range 0..1 and _hideInRange true: 0.5 is in range,
		// true^true=false, so the object is hidden. 2 is out of range, so it is shown.
		bool aInRange = v >= _range.min && v <= _range.max;
		_hideObj.SetActive(aInRange ^ _hideInRange);
	}
	private void ValueChanged(float v) {
		ShowObject(v);
	}
}
