/// <summary>
/// Extends IBaseUpdateable with one parameterless LateUpdateObject method for implementers.
/// </summary>
public interface ILateUpdatable : IBaseUpdateable {
	void LateUpdateObject();
}
