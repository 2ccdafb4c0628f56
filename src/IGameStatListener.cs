/// <summary>
/// Declares a receiver for a GameStatId with its stat data, plus an IsActive flag.
/// </summary>
public interface IGameStatListener {
	void PushStat(GameStatId id, GameStatListener.StatData data);
	bool IsActive { get; }
}
