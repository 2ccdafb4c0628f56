using UnityEngine;

/// <summary>
/// Reading is all that evaluation needs, so formulas depend only on this.
/// </summary>
public interface IExprContext {
	int GetValue(string key);
}

public abstract class ExprVarHolderBase : MonoBehaviour, IExprContext {
	public abstract int GetValue(string key);
	public abstract void SetValue(string key, int value);
}
