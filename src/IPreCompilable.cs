/// <summary>
/// Declares one GetAllExprs method that returns its results as a string array.
/// </summary>
public interface IPreCompilable {
	string[] GetAllExprs();
}
