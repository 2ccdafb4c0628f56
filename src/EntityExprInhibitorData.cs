/*
 * Holds one expression string, compiles it on first Execute and caches the result, and exposes the
 * string through IPreCompilable.
 */
using UnityEngine;

[PersistentScriptableObject]
public class EntityExprInhibitorData : ScriptableObject, IPreCompilable
{
	string[] IPreCompilable.GetAllExprs()
	{
		return new string[] { _inhibitIf };
	}
	
	public bool Execute(IExprContext forEnt)
	{
		// Compiled once; changing _inhibitIf afterwards does not recompile.
		if (realExpr == null) {
			realExpr = ExpressionEvaluator.Compile(_inhibitIf);
		}
		
		return realExpr.BoolEvaluate(forEnt);
	}

	[SerializeField]
	string _inhibitIf;
	
	CompiledExpression realExpr;
}
