/*
 * Routes leaderboard calls to a platform implementation created on the first access to Instance.
 * If an implementation is created, a system object hosts the listener. If none is created, a dummy
 * that reports inactive and never answers is used instead. Record queries return a tag whose
 * Cancel drops the caller's callback, so a late result is ignored. Availability changes are
 * broadcast through a static event.
 */
using UnityEngine;

public class LeaderboardListener : MonoBehaviour, ILeaderboardListener
{
	public interface ILeaderboardImpl
	{
		void GetRecords(LeaderboardId board, int offset, int max, GetRecordsFunc onDone);

		void SendRecord(LeaderboardId board, Record record);
		
		bool IsAvailable();
	}

	public struct Record
	{
		public int data;
	}

	public delegate void GetRecordsFunc(bool success, RecordsResult result);

	public delegate void OnAvailableChangeFunc(bool available);

	public interface IEventTag
	{
		void Cancel();
	}

	public class RecordsResult
	{
		public Record[] data;
		public int totalAvailable;
	}

	private class DummyListener : ILeaderboardListener
	{
		private class DummyTag : IEventTag
		{
			public void Cancel() { }
		}

		IEventTag ILeaderboardListener.GetRecords(LeaderboardId board, int offset, int max, GetRecordsFunc onDone)
		{
			// This tag never fires, so onDone is never called.
			return new DummyTag();
		}

		void ILeaderboardListener.SendRecord(LeaderboardId board, Record record)
		{
		}

		bool ILeaderboardListener.IsActive
		{
			get { return false; }
		}
	}

	private class EventTag : IEventTag
	{
		private GetRecordsFunc onDone;

		public EventTag(GetRecordsFunc onDone)
		{
			this.onDone = onDone;
		}

		public void Cancel()
		{
			onDone = null;
		}

		public void Fire(bool success, RecordsResult result)
		{
			// The callback is cleared before the call, so it runs at most once even if Fire is
			// called again.
			GetRecordsFunc cb = onDone;
			onDone = null;
			if (cb != null)
				cb(success, result);
		}
	}


	public static event OnAvailableChangeFunc OnAvailableChange;
	private ILeaderboardImpl currentImpl;
	private static ILeaderboardListener instance;

	IEventTag ILeaderboardListener.GetRecords(LeaderboardId board, int offset, int max, GetRecordsFunc onDone)
	{
		EventTag tag = new EventTag(onDone);
		// The result is routed through the tag rather than straight to onDone, so Cancel takes
		// effect.
		currentImpl.GetRecords(board, offset, max, (bool s, RecordsResult r) => SendResult(tag, s, r));
		return tag;
	}

	void ILeaderboardListener.SendRecord(LeaderboardId board, Record record)
	{
		currentImpl.SendRecord(board, record);
	}

	bool ILeaderboardListener.IsActive
	{
		// False until Init supplies an implementation and that implementation reports it is
		// available.
		get { return currentImpl != null && currentImpl.IsAvailable(); }
	}

	private void Init(ILeaderboardImpl impl)
	{
		this.currentImpl = impl;
	}

	private static void SendResult(EventTag tag, bool success, RecordsResult result)
	{
		tag.Fire(success, result);
	}

	private static ILeaderboardImpl GetCurrentImpl()
	{
		// Calls a static Create method on the type named by the current platform; Instance falls
		// back to the dummy when this yields null.
		return Utility.CallCreateMethod<ILeaderboardImpl>(PlatformInfo.Current.LeaderboardImplName, "Create", null);
	}

	public static ILeaderboardListener Instance {
		get {
			if (instance == null)
			{
				ILeaderboardImpl impl = GetCurrentImpl();
				if (impl != null)
				{
					LeaderboardListener listener = SystemRoot.FindOrMakeSystemObject<LeaderboardListener>("Leaderboards", false);
					listener.Init(impl);
					instance = listener;
				}
				else
					instance = new DummyListener();
			}
			return instance;
		}
	}

	public static void StartBoard()
	{
		if (Instance.IsActive)
		{
		}
	}

	public static void SendAvailableChange(bool avail)
	{
		if (OnAvailableChange != null)
			OnAvailableChange(avail);
	}
}
