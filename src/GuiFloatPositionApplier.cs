/*
 * Moves _caret between _start and _end according to a float. The float comes as applied content or
 * from change events of a linked GuiFloatChangeObject.
 */
using UnityEngine;

public class GuiFloatPositionApplier : GuiContentApplier {
	[SerializeField]
	private Transform _caret;
	[SerializeField]
	private Transform _start;
	[SerializeField]
	private Transform _end;
	[SerializeField]
	private GuiFloatChangeObject _value;
	
	void Awake() {
		if (_value != null) {
			_value.OnFloatChange += OnChange;
			UpdatePosition(_value.Value);
		}
	}
	void OnDestroy() {
		if (_value != null) {
			_value.OnFloatChange -= OnChange;
		}
	}

	protected override bool CanMatch(object data) {
		return data is float;
	}
	protected override void DoApply(object data) {
		float floatData = (float)data;
		UpdatePosition(floatData);
		if (_value != null) {
			_value.SetValue(floatData, false);
		}
	}
	private void UpdatePosition(float value) {
		// Vector3.Lerp clamps value to 0..1. So 0.25 puts the caret a quarter of the way from
		// start to end, and values outside that range stay at the ends.
		_caret.position = Vector3.Lerp(_start.position, _end.position, value);
	}
	private void OnChange(float value) {
		UpdatePosition(value);
	}
}
