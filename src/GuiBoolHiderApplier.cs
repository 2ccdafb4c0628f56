/*
 * Activates or deactivates _hideObj from a bool that comes either as applied content or from a
 * linked GuiBoolChangeObject's change event. An applied value is also written back to that object,
 * with false as the second argument.
 */
using UnityEngine;

public class GuiBoolHiderApplier : GuiContentApplier {
	[SerializeField]
	private GameObject _hideObj;
	[SerializeField]
	private bool _hideOnTrue;
	[SerializeField]
	private GuiBoolChangeObject _value;
	
	void Awake() {
		if (_value != null) {
			_value.OnBoolChange += ValueChanged;
			ShowObject(_value.Value);
		}
	}
	void OnDestroy() {
		if (_value != null) {
			_value.OnBoolChange -= ValueChanged;
		}
	}
	protected override bool CanMatch(object data) {
		return data is bool;
	}
	protected override void DoApply(object data) {
		bool boolData = (bool)data;
		ShowObject(boolData);
		if (_value != null) {
			_value.SetValue(boolData, false);
		}
	}
	private void ShowObject(bool v) {
		// XOR with _hideOnTrue: when it is false, the object is active for true. When it is true,
		// the object is active for false.
		_hideObj.SetActive(v^_hideOnTrue);
	}
	private void ValueChanged(bool v) {
		ShowObject(v);
	}
}
