/*
 * Abstract component base for anything that reads and stores expression variables.
 */
using UnityEngine;

public abstract class ExprVarHolderBase : MonoBehaviour, IExprContext {
	public abstract int GetValue(string key);
	public abstract void SetValue(string key, int value);
}
