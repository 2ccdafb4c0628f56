using UnityEngine;

namespace Stats
{
	/// <summary>
	/// Forwards every pushed stat to a CalderenLink component on its own new GameObject, which is
	/// started with the service address and game tag.
	/// </summary>
	public class CalderenUplink : StatsSystem.IUplink
	{
		// The service address comes from the STATS_URL setting, defaulting to the one named here.
		private static string ServiceAddress { get { return System.Environment.GetEnvironmentVariable("STATS_URL") ?? "http://stats.example/api/stats"; } }
		private static readonly string GameTag = "dew2";

		private CalderenLink link;

		#region Stats uplink API

		void StatsSystem.IUplink.PushInt (string key, int value)
		{
			link.GotInt(key, value);
		}

		void StatsSystem.IUplink.PushString (string key, string value)
		{
			link.GotString(key, value);
		}

		void StatsSystem.IUplink.ForceFlush()
		{
			link.Flush();
		}
		#endregion

		#region Implementation

		public static StatsSystem.IUplink Create()
		{
			return new CalderenUplink();
		}

		private CalderenUplink()
		{
			GameObject obj = new GameObject("CaldeRen_Uplink");
			link = obj.AddComponent<CalderenLink>();
			link.Startup(ServiceAddress, GameTag);
		}

		#endregion
	}
}
