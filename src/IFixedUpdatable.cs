/// <summary>
/// Extends IBaseUpdateable with one parameterless FixedUpdateObject method for implementers.
/// </summary>
public interface IFixedUpdatable : IBaseUpdateable {
	void FixedUpdateObject();
}
