/*
 * Stat sink that logs each pushed stat to the console. Percent stats are scaled by 100, so 0.25
 * logs as 25; other stats log their raw value.
 */
using UnityEngine;
using Gamestats;

namespace Gamestats {
	public class TestGameStatSink : GameStatListener.IStatSink {
		public static GameStatListener.IStatSink Create() {
			return new TestGameStatSink ();
		}

		void GameStatListener.IStatSink.PushStat (GameStatId id, GameStatListener.StatData data) {
			if (id.Mode == GameStatId.TypeMode.Percent) {
				Debug.Log ("Pushing " + id + ", " + (data.Percent * 100f));
			} else {
				Debug.Log ("Pushing " + id + ", " + (data.Value));
			}
		}
	}
}
