/*
 * Holds named integer variables for expressions, seeded from inspector start values, optionally
 * persisted through a saver, and falling back to a parent holder for names it lacks. Local
 * changes, and changes relayed from the parent, are announced through OnVarChange with this holder
 * as the sender.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExprVarHolder : ExprVarHolderBase {
	[SerializeField] private Data[] _startValues;
	[SerializeField] private SaverOwner _saver;
	[SerializeField] private string _savePath;
	
	[SerializeField] private ExprVarHolder _baseCtx;
	
	[System.Serializable]
	public class Data {
		public string name;
		public int value;
	}
	
	Dictionary<string, int> vars = new Dictionary<string, int>();
	
	public delegate void OnVarChangeFunc(ExprVarHolder holder, string var, int value);
	public event OnVarChangeFunc OnVarChange;
	
	void OnEnable() {
		vars.Clear();
		if (_startValues != null) {
			// Filled from last to first, so with a duplicate name the earliest entry wins: entries
			// a=1 then a=2 leave a at 1.
			for (int i = _startValues.Length - 1; i >= 0; --i) {
				Data v = _startValues[i];
				vars[v.name] = v.value;
			}
		}
		if (_baseCtx != null) {
			_baseCtx.OnVarChange += BaseVarChanged;
		}
		
		// Start values reach only listeners already subscribed when the component is enabled.
		if (OnVarChange != null && _startValues != null) {
			for (int i = _startValues.Length - 1; i >= 0; --i) {
				Data v = _startValues[i];
				if (OnVarChange != null) OnVarChange.Invoke(this, v.name, v.value);
			}
		}
	}
	
	void OnDisable() {
		if (_baseCtx != null) {
			_baseCtx.OnVarChange -= BaseVarChanged;
		}
	}
	
	void BaseVarChanged(ExprVarHolder holder, string var, int value) {
		if (OnVarChange != null) OnVarChange.Invoke(this, var, value);
	}
	
	IDataSaver GetSaver(bool weak) {
		if (_saver == null) return null;
		return _saver.GetSaver(_savePath, weak);
	}
	
	public bool HasValue(string key) {
		var saver = GetSaver(true);
		if (saver != null) return saver.HasData(key);
		return vars.ContainsKey(key);
	}
	
	public override int GetValue(string key) {
		var saver = GetSaver(true);
		if (saver != null && saver.HasData(key)) {
			return saver.LoadInt(key);
		}
		// A missing key with no parent leaves r at 0 from TryGetValue, so unknown names read as 0;
		// a saver entry, when present, is preferred over both.
		int r;
		if (!vars.TryGetValue(key, out r)) {
			if (_baseCtx != null) {
				return _baseCtx.GetValue(key);
			}
		}
		return r;
	}
	
	public override void SetValue(string key, int value) {
		vars[key] = value;
		var saver = GetSaver(false);
		if (saver != null) saver.SaveInt(key, value);
		if (OnVarChange != null) OnVarChange.Invoke(this, key, value);
	}
}
