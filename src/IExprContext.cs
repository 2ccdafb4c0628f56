/// <summary>
/// Declares reading and writing integer values addressed by string keys.
/// </summary>
public interface IExprContext {
	int GetValue(string key);
	void SetValue(string key, int value);
}
