/// <summary>
/// Declares paged record fetching by offset and max that returns an event tag and reports through a
/// callback, record sending, and an IsActive flag.
/// </summary>
public interface ILeaderboardListener {
	LeaderboardListener.IEventTag GetRecords(LeaderboardId board, int offset, int max, LeaderboardListener.GetRecordsFunc onDone);
	void SendRecord(LeaderboardId board, LeaderboardListener.Record record);
	bool IsActive { get; }
}
