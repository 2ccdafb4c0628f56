/// <summary>
/// Declares one parameterless ReleaseMesh method for implementers to provide.
/// </summary>
public interface IMeshCreator {
	void ReleaseMesh();
}
