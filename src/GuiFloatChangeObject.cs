/*
 * Holds a float value that subclasses can veto through ValueChanging and, when changed with events
 * on, reports through OnFloatChange and then the onchange callback.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public abstract class GuiFloatChangeObject : MonoBehaviour, IGuiEvent, IGuiOnchangeFloat
{
	[SerializeField]
	private float _startValue;
	[SerializeField]
	private bool _releaseEnd;

	public delegate void OnChangeFunc(float value);
	public event OnChangeFunc OnFloatChange;
		
	public GuiNode.OnFloatFunc onchange { get; set; }
	public object context { get; set; }

	protected virtual bool ValueChanging(float v) {
		return true;
	}
	public float Value { get {
			return _startValue;
		} }
	public bool SetValue (float value, bool sendEvents) {
		// Unchanged or rejected values return false only when _releaseEnd is set; a stored change
		// always returns true.
		if (value == _startValue)
			return !_releaseEnd;
		
		if (!ValueChanging(value))
			return !_releaseEnd;
		
		_startValue = value;

		if (!sendEvents)
			return true;
		
		if (OnFloatChange != null)
			OnFloatChange (value);
		
		if (onchange != null) {
			onchange(value, context ?? this);
		}
		return true;
	}
}
