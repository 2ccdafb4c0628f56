/// <summary>
/// The per-frame counterpart of IFixedUpdatable and ILateUpdatable.
/// </summary>
public interface IUpdatable : IBaseUpdateable {
	void UpdateObject();
}
