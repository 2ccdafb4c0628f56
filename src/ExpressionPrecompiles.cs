/*
 * Finds precompiled expression delegates by reflection on a Generated.CompExprs type, if the
 * executing assembly has one. Its public static LookupFunction maps an expression id to a method
 * name, and the non-public static method of that name is bound as a CompiledFuncType.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;

public static class ExpressionPrecompiles {
	delegate string GetExprFunc(string id);
	static GetExprFunc savedGetSavedExpr = null;
	static bool checkedExprType = false;
	static System.Type compExprType = null;
	
	static Dictionary<string, ExpressionEvaluator.CompiledFuncType> savedCompFuncs = new Dictionary<string, ExpressionEvaluator.CompiledFuncType>();
	
	static string GetSavedExpr(string id) {
		// The type lookup runs at most once; checkedExprType stops repeated searches when the type
		// or LookupFunction is absent.
		if (savedGetSavedExpr == null && !checkedExprType) {
			checkedExprType = true;
			var t = Assembly.GetExecutingAssembly().GetType("Generated.CompExprs");
			if (t != null) {
				compExprType = t;
				var func = t.GetMethod("LookupFunction", BindingFlags.Static | BindingFlags.Public);
				if (func != null) {
					savedGetSavedExpr = System.Delegate.CreateDelegate(typeof(GetExprFunc), func) as GetExprFunc;
				}
			}
		}
		if (savedGetSavedExpr != null) return savedGetSavedExpr(id);
		return null;
	}
	
	static ExpressionEvaluator.CompiledFuncType GetCompiledFunc(string funcName) {
		if (compExprType != null) {
			var func = compExprType.GetMethod(funcName, BindingFlags.Static | BindingFlags.NonPublic);
			if (func != null) {
				return System.Delegate.CreateDelegate(typeof(ExpressionEvaluator.CompiledFuncType), func) as ExpressionEvaluator.CompiledFuncType;
			}
		}
		return null;
	}
	
	public static ExpressionEvaluator.CompiledFuncType GetCompiledFuncForId(string id) {
		var funcName = GetSavedExpr(id);
		if (!string.IsNullOrEmpty(funcName)) {
			ExpressionEvaluator.CompiledFuncType f;
			// Results are cached per method name, including null when no such method exists, so
			// reflection runs once per name.
			if (!savedCompFuncs.TryGetValue(funcName, out f)) {
				f = GetCompiledFunc(funcName);
				savedCompFuncs.Add(funcName, f);
			}
			return f;
		}
		return null;
	}
}
