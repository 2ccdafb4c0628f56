/*
 * Exposes a level timer's current value to expressions, passing other keys and every write to an
 * optional parent holder.
 */
using UnityEngine;

public class ExprVarTimer : ExprVarHolderBase {
	[SerializeField] private LevelTime _time;
	[SerializeField] private string _timer;
	[SerializeField] private ExprVarHolderBase _baseCtx;
	
	float GetTime() {
		if (_time == null) _time = LevelTime.Instance;
		return _time.GetTime(_timer);
	}
	
	static float Frac(float f) { return f - (int)f; }
	
	public override int GetValue(string key) {
		if (key == "value") return (int)GetTime();
		// For a time of 12.3456, value gives 12 and decimal gives 345, the truncated thousandths.
		if (key == "decimal") return (int)(Frac(GetTime()) * 1000);
		if (_baseCtx != null) return _baseCtx.GetValue(key);
		return 0;
	}
	
	public override void SetValue(string key, int value) {
		if (_baseCtx != null) _baseCtx.SetValue(key, value);
	}
}
