/*
 * Holds a bool value that subclasses can veto through ValueChanging and that, when changed with
 * events on, notifies both the OnBoolChange event and the onchange callback.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public abstract class GuiBoolChangeObject : MonoBehaviour, IGuiEvent, IGuiOnchangeBool
{
	[SerializeField]
	private bool _startValue;

	public delegate void OnChangeFunc(bool value);
	public event OnChangeFunc OnBoolChange;
	

	public GuiNode.OnBoolFunc onchange { get; set; }
	public object context { get; set; }

	public bool Value { get {
						return _startValue;
					} }

	protected virtual bool ValueChanging(bool v) {
		return true;
	}
	public void SetValue(bool v, bool sendEvents) {
		if (v == _startValue)
			return;
		
		if (!ValueChanging(!_startValue))
			return;
		
		_startValue = v;

		if (!sendEvents)
			return;

		if (OnBoolChange != null)
			OnBoolChange (v);
		
		if (onchange != null) {
			// The callback gets the context if set, else this object.
			onchange(v, context ?? this);
		}
	}
}
