/*
 * Fake leaderboard implementation. Queries produce up to ten random scores, delivered after a
 * ten-second delay through an updatable registered with the object updater. Sends are only logged,
 * and it always reports itself available. Create matches the static factory shape that the
 * listener invokes.
 */
using UnityEngine;

public class TestLeaderboardImpl : LeaderboardListener.ILeaderboardImpl
{
	private class Result : IBaseUpdateable, IUpdatable
	{
		private float timer;
		private bool success;
		private LeaderboardListener.RecordsResult result;
		private LeaderboardListener.GetRecordsFunc onDone;
		private ObjectUpdater updater;


		public Result(ObjectUpdater updater, float time, bool success, LeaderboardListener.RecordsResult result, LeaderboardListener.GetRecordsFunc onDone)
		{
			this.timer = time;
			this.success = success;
			this.result = result;
			this.onDone = onDone;
			this.updater = updater;
			updater.AddUpdatable(this);
		}

		void IUpdatable.UpdateObject()
		{
			timer -= Time.deltaTime;
			if (timer <= 0f)
			{
				// The callback is cleared before it is called so it runs once, and the updatable
				// then removes itself.
				LeaderboardListener.GetRecordsFunc temp = onDone;
				onDone = null;

				if (temp != null)
					temp(success, result);

				if (updater != null)
					updater.RemoveUpdatable(this);
			}
		}

		UpdatableLayer IBaseUpdateable.Layer
		{
			get { return null; }
		}
	}

	void LeaderboardListener.ILeaderboardImpl.GetRecords(LeaderboardId board, int offset, int max, LeaderboardListener.GetRecordsFunc onDone)
	{
		int count = max;
		// Counts outside 1..10 become 10, e.g. a max of 0 or 25 gives ten records.
		if (count <= 0 || count > 10)
			count = 10;

		LeaderboardListener.Record[] records = new LeaderboardListener.Record[count];
		for (int i = 0; i < records.Length; i++)
		{
			records[i].data = Random.Range(1, 10000);
		}

		LeaderboardListener.RecordsResult result = new LeaderboardListener.RecordsResult();
		result.data = records;
		// Reports the larger of max and count, e.g. a max of 25 reports 25 while returning ten
		// records.
		result.totalAvailable = Mathf.Max(max, count);

		ObjectUpdater updater = ObjectUpdater.Instance;
		// The Result registers itself in its constructor, so no reference to it needs to be kept.
		new Result(updater, 10f, true, result, onDone);
	}

	void LeaderboardListener.ILeaderboardImpl.SendRecord(LeaderboardId board, LeaderboardListener.Record record)
	{
		Debug.Log("Set leaderboard record " + board + " => " + record.data);
	}

	bool LeaderboardListener.ILeaderboardImpl.IsAvailable()
	{
		return true;
	}

	public static LeaderboardListener.ILeaderboardImpl Create()
	{
		return new TestLeaderboardImpl();
	}
}
