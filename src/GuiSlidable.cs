/*
 * Slider storing a 0 to 1 fraction of _range, moved by relative directions, absolute positions or
 * single steps.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GuiSlidable : GuiFloatChangeObject, IGuiEvent, IGuiOnchangeFloat
{
	[SerializeField]
	private Range _range;
	[SerializeField]
	private float _step = 0.1f;
	[SerializeField]
	private Vector2 _slideMask = Vector2.right;
	[SerializeField]
	private bool _forceStep = false;
	[SerializeField]
	private bool _repeat = false;

	public Range Range { get {
			return _range;
		}
		set { _range = value; }
	}
	public float Step { get {
			return _step;
		}
		set { _step = value; }
	}

	protected override bool ValueChanging(float v) {
		v = MapToRange (v);
		return v >= _range.min && v <= _range.max;
	}

	private float MapToRange(float v) {
		return _range.min + v * (_range.max - _range.min);
	}
	private float UnmapRange(float v) {
		return (v - _range.min) / (_range.max - _range.min);
	}
	private float CalcVal(float diff) {
		if (!_repeat)
			return Mathf.Clamp (MapToRange (Value) + diff, _range.min, _range.max);
		// With _repeat, going past max wraps: 9.95 plus 0.1 in range 0 to 10 becomes 0.05.
		return Mathf.Repeat (MapToRange (Value) + diff - _range.min, _range.max - _range.min) + _range.min;
	}

	public bool UpdateValue(Vector2 dir) {
		// Y is flipped before projecting onto _slideMask.
		dir.y = -dir.y;
		float d = Vector2.Dot (dir, _slideMask);
		if (Mathf.Abs (d) < 0.01f)
			return false;
		if (_forceStep)
			d = Mathf.Sign (d);
		float n = CalcVal (d * _step);
		return SetValue (UnmapRange (n), true);
	}
	public bool UpdateAbs(Vector2 pos) {
		pos.y = 1 - pos.y;
		float n = Mathf.Clamp01(Vector2.Dot (pos, _slideMask));
		if (_forceStep) {
			// Snaps to a multiple of _step: range 0 to 10, step 0.5, n 0.43 maps to 4.3 and snaps
			// to 4.5.
			float f = Mathf.RoundToInt (MapToRange (n) / _step) * _step;
			return SetValue (UnmapRange (f), true);
		}
		return SetValue (n, true);
	}
	public void UpdateStep(bool inc) {
		float dir = inc ? 1 : -1;
		float n = CalcVal (dir * _step);
		SetValue (UnmapRange (n), true);
	}
}
