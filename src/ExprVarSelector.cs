/*
 * Routes variable reads and writes to one of several holders, chosen on each call by evaluating a
 * selector expression.
 */
using UnityEngine;

public class ExprVarSelector : ExprVarHolderBase {
	[SerializeField] private ExpressionHolder _selectorExpr;
	[SerializeField] private ExprVarHolderBase _selectorContext;
	[SerializeField] private ExprVarHolderBase[] _contexts;
	[SerializeField] private ExprVarHolderBase _fallback;
	
	private ExprVarHolderBase GetRealContext() {
		if (_selectorExpr != null) {
			var index = _selectorExpr.Evaluate(_selectorContext);
			// An out-of-range index, such as 3 with three contexts, uses _fallback; a null choice
			// reads as 0 and drops writes.
			if (index >= 0 && index < _contexts.Length) {
				return _contexts[index];
			}
		}
		return _fallback;
	}
	
	public override int GetValue(string key) {
		var ctx = GetRealContext();
		if (ctx != null) return ctx.GetValue(key);
		return 0;
	}
	
	public override void SetValue(string key, int value) {
		var ctx = GetRealContext();
		if (ctx != null) ctx.SetValue(key, value);
	}
}
