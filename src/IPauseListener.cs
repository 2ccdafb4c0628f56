/// <summary>
/// Extends IBaseUpdateable with a PauseChanged call that receives a bool pause state.
/// </summary>
public interface IPauseListener : IBaseUpdateable {
	void PauseChanged(bool pause);
}
