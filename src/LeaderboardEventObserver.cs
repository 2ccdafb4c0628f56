/*
 * Reads an integer through a saver path and submits it to a leaderboard when the observer
 * activates or fires, but only while the global listener reports itself active.
 */
using UnityEngine;

public class LeaderboardEventObserver : RoomEventObserver
{
	[SerializeField] private LeaderboardId _board;
	[SerializeField] private SaverOwner _saver;
	[SerializeField] private string _valuePath;
	[SerializeField] private bool _sendOnFast;

	private void DoSend()
	{
		ILeaderboardListener listener = LeaderboardListener.Instance;
		if (listener.IsActive)
		{
			string valueName;
			// A null saver means the path did not resolve, so nothing is sent.
			IDataSaver valueSaver = _saver.GetSaverAndName(_valuePath, out valueName, true);
			if (valueSaver != null)
			{
				LeaderboardListener.Record record = new LeaderboardListener.Record();
				record.data = valueSaver.LoadInt(valueName);
				listener.SendRecord(_board, record);
			}
		}

	}

	protected override void OnActivate(bool activate)
	{
		if (activate)
			DoSend();
	}

	protected override void OnFire(bool fast)
	{
		// Fast fires send only when _sendOnFast is set; normal fires always send.
		if (!fast || _sendOnFast)
			DoSend();
	}
}
