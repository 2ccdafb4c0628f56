/*
 * Tests the stats uplink and the remote log against local sockets. A module initializer points
 * STATS_URL at a loopback stats service before any test runs, and WithStatsService swaps in a
 * fresh service per test. It clears the cached uplink before and after, so each test's uplink
 * reads the current URL. The stats tests cover batching by time and by count, flushing, posting on
 * quit, stats from a player moving through rooms and from the shipped start, and the warning on a
 * failed upload. The remote log tests read framed lines from a TCP port while stepping the engine.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using StatsService;
using UnityEngine;
using Xunit;

/// <summary>
/// The shipped platform names the stats uplink, so every test's stats go to a stats service on
/// loopback, never to the address the uplink's code names.
/// </summary>
static class LoopbackStats
{
	/// <summary>
	/// Created when the initializer first reads the field, and kept for the whole run so the URL
	/// keeps answering.
	/// </summary>
	static readonly StatsServer server = new StatsServer();

	[ModuleInitializer]
	internal static void PointStatsUrlAtLoopback()
	{
		Environment.SetEnvironmentVariable("STATS_URL", server.Url);
	}
}

[Collection("engine")]
public class NetworkTests
{
	/// <summary>Runs the stats uplink the shipped platform names, posting to a stats service on loopback.</summary>
	static void WithStatsService(Action<StatsServer> test)
	{
		TestScene.Fresh();
		// The uplink is cached in a static field. Clearing it makes the next stats call build a
		// new uplink from the URL set below.
		Statics.Clear(typeof(StatsSystem), "savedUplink");
		string before = Environment.GetEnvironmentVariable("STATS_URL");
		using (var server = new StatsServer())
		{
			Environment.SetEnvironmentVariable("STATS_URL", server.Url);
			try
			{
				test(server);
			}
			finally
			{
				// Restoring the old URL and clearing the cache again keeps later tests from
				// reusing an uplink aimed at this disposed service.
				Environment.SetEnvironmentVariable("STATS_URL", before);
				Statics.Clear(typeof(StatsSystem), "savedUplink");
			}
		}
	}

	[Fact]
	public void PushedStatsAreBatchedAndPostedToTheStatsService()
	{
		WithStatsService(server =>
		{
			Assert.True(StatsSystem.IsActive());
			StatsSystem.PushInt("RoomTime_Dungeon1_Entrance", 12);
			StatsSystem.PushString("Death_Player", "Dungeon1_Entrance");
			Engine.Run(20f);
			Thread.Sleep(50);
			// Twenty engine seconds aren't enough for the timed flush. The short sleep gives any
			// post time to arrive before the count is checked.
			Assert.Equal(0, server.Batches);

			Engine.Run(11f);
			// Thirty-one seconds in, the two stats go out as one batch, with strings in quotes and
			// numbers bare.
			Assert.True(server.WaitUntil(s => s.Batches == 1));
			Assert.Equal(new[] { "dew2 RoomTime_Dungeon1_Entrance = 12", "dew2 Death_Player = \"Dungeon1_Entrance\"" },
				server.Stats.ConvertAll(s => s.ToString()).ToArray());

			for (int i = 0; i < 32; i++) StatsSystem.PushInt("Count_" + i, i);
			// Thirty-two pushes produce a batch without more engine time, for 34 stats in all,
			// with Count_31 last at index 33.
			Assert.True(server.WaitUntil(s => s.Batches == 2));
			Assert.Equal(34, server.Stats.Count);
			Assert.Equal("31", server.Stats[33].Value);

			StatsSystem.PushString("Menu", "quit \"now\"");
			StatsSystem.ForceFlush();
			Assert.True(server.WaitUntil(s => s.Batches == 3));
			StatsSystem.PushInt("Frames", 9);
			Engine.Quit();
			// Quitting sends what is still queued, here only Frames, as a fourth batch. The
			// escaped quotes in the menu value come back unchanged at index 34.
			Assert.True(server.WaitUntil(s => s.Batches == 4));
			Assert.Equal("quit \"now\"", server.Stats[34].Value);
			Assert.Equal("Frames", server.Stats[35].Key);
		});
	}

	[Fact]
	public void ThePlayersRoomTimeAndDeathReachTheStatsService()
	{
		WithStatsService(server =>
		{
			PlayerSpawner spawner = null;
			Engine.SceneLoader = level =>
			{
				LevelRoot root = RoomScene.Level();
				RoomScene.Room(root, "Hall", Vector3.zero);
				RoomScene.Room(root, "Vault", new Vector3(20, 0, 0));
				GameObject go = new GameObject("PlayerSpawner");
				go.SetActive(false);
				spawner = EntityScene.Add<PlayerSpawner>(go, "_playerPrefab",
					EntityScene.Prefab("Player", 3f, p => EntityScene.Add<EntityStatsCounter>(p)));
				go.SetActive(true);
			};
			Application.LoadLevel("Dungeon1");
			// Two steps let the level load and the spawner produce the player read on the next
			// line.
			Engine.Step();
			Engine.Step();
			Entity player = spawner.Player;

			Engine.Run(4f);
			EntityScene.Hit(player, 1);
			player.MovePosition(new Vector3(20, 0, 0));
			Engine.Run(1f);
			EntityScene.Hit(player, 5);
			StatsSystem.ForceFlush();

			Assert.True(server.WaitUntil(s => s.Stats.Count == 3));
			// Four seconds in Hall, one in Vault after the move to x = 20, and the death after the
			// second hit is counted in Vault.
			Assert.Equal(new[] { "dew2 RoomTime_Dungeon1_Hall = 4", "dew2 RoomTime_Dungeon1_Vault = 1", "dew2 Death_Player = \"Dungeon1_Vault\"" },
				server.Stats.ConvertAll(s => s.ToString()).ToArray());
		});
	}

	[Fact]
	public void FromTheStartThePlayersTimeInTheFirstRoomReachesTheStatsServiceOnQuit()
	{
		WithStatsService(server =>
		{
			ShippedDataTests.Start();
			TestScene.Press(KeyCode.UpArrow, 60);
			TestScene.Steps(60); // the intro dialogue the door plate plays, to its end
			for (int i = 0; i < 3; i++) TestScene.Press(KeyCode.Return);
			TestScene.Press(KeyCode.UpArrow, 120);
			Assert.Equal("Room2", UnityEngine.Object.FindObjectOfType<LevelRoot>().CurrentRoom.RoomName);
			Engine.Quit();
			Assert.True(server.WaitUntil(s => s.Stats.Count == 1));
			// On quit, only one stat is posted: 3 seconds in Room1. Room2 gets no stat.
			Assert.Equal("dew2 RoomTime_Main_Room1 = 3", server.Stats[0].ToString());
		});
	}

	[Fact]
	public void AFailedUploadIsLoggedAndNothingIsSentWithoutAnUplink()
	{
		WithStatsService(server =>
		{
			string url = server.Url;
			// Disposing the service leaves the uplink posting to a URL that nothing answers.
			server.Dispose();
			using (var log = new LogCapture())
			{
				StatsSystem.PushInt("Lost", 1);
				StatsSystem.ForceFlush();
				var watch = System.Diagnostics.Stopwatch.StartNew();
				while (!log.Has("Warning: Stats upload to " + url + " failed") && watch.ElapsedMilliseconds < 5000) Thread.Sleep(5);
				Assert.True(log.Has("Warning: Stats upload to " + url + " failed"), string.Join("\n", log.Lines));
			}
		});

		TestScene.Fresh();
		Statics.Clear(typeof(StatsSystem), "savedUplink");
		// An empty platform config names no uplink. Stats are then inactive, pushes and flushes do
		// nothing, and no uplink object is created.
		using (new TestPlatform("{}"))
		{
			Assert.False(StatsSystem.IsActive());
			StatsSystem.PushInt("Nowhere", 1);
			StatsSystem.ForceFlush();
			Assert.Null(GameObject.Find("CaldeRen_Uplink"));
		}
		Statics.Clear(typeof(StatsSystem), "savedUplink");
	}

	/// <summary>
	/// Appends to the caller's text, so later calls see everything received so far and find frames
	/// that arrived in an earlier read. When nothing is waiting, it steps the engine so the logger
	/// can send. It gives up after five seconds and returns all the text, leaving the caller's
	/// asserts to report what was missing.
	/// </summary>
	static string ReadUntil(NetworkStream stream, StringBuilder text, string end)
	{
		var buffer = new byte[4096];
		var watch = System.Diagnostics.Stopwatch.StartNew();
		while (!text.ToString().Contains(end) && watch.ElapsedMilliseconds < 5000)
		{
			if (stream.DataAvailable) text.Append(Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
			else
			{
				Engine.Step();
				Thread.Sleep(2);
			}
		}
		return text.ToString();
	}

	[Fact]
	public void TheRemoteLogSendsItsLinesInFramesIncludingThoseFromBeforeTheConnection()
	{
		TestScene.Fresh();
		NetLogger.Init();
		Debug.Log("before the client");
		Debug.LogWarning("careful");

		using (var client = new TcpClient())
		{
			client.Connect(IPAddress.Loopback, 11001);
			NetworkStream stream = client.GetStream();
			var text = new StringBuilder();
			ReadUntil(stream, text, "<!Log sink accepted, captain Needa\n!>");

			Debug.LogError("broken");
			for (int i = 0; i < 200; i++) Debug.Log("line " + i);
			string got = ReadUntil(stream, text, "<!line 199\n!>");

			int at = 0;
			// Each frame is searched from the end of the previous match, so the frames must arrive
			// in this order. The lines logged before the connection come first, warnings and
			// errors get prefixes, and every line is wrapped between <! and a newline plus !>.
			foreach (string frame in new[] { "<!before the client\n!>", "<!warn:careful\n!>", "<!A NetLogger request!\n!>",
				"<!Log sink accepted, captain Needa\n!>", "<!err:broken\n\n!>", "<!line 0\n!>", "<!line 100\n!><!line 101\n!>", "<!line 199\n!>" })
			{
				int found = got.IndexOf(frame, at, StringComparison.Ordinal);
				Assert.True(found >= 0, "missing in order: " + frame);
				at = found + frame.Length;
			}

			// Resetting the engine closes the logger, which sends a last frame to the client.
			Engine.Reset();
			Assert.Contains("<!Stop listening\n!>", ReadUntil(stream, text, "<!Stop listening\n!>"));
		}
	}

	[Fact]
	public void TheRemoteLogTakesANewClientOnceTheFirstHasGone()
	{
		TestScene.Fresh();
		NetLogger.Init();
		using (var first = new TcpClient())
		{
			first.Connect(IPAddress.Loopback, 11001);
			ReadUntil(first.GetStream(), new StringBuilder(), "<!Log sink accepted, captain Needa\n!>");
		}
		// Lines logged with no client connected must not stop the logger from taking the next one.
		for (int i = 0; i < 20; i++)
		{
			Debug.Log("nobody listens " + i);
			Engine.Step();
			Thread.Sleep(2);
		}

		using (var second = new TcpClient())
		{
			second.Connect(IPAddress.Loopback, 11001);
			var text = new StringBuilder();
			Assert.Contains("<!Log sink accepted, captain Needa\n!>", ReadUntil(second.GetStream(), text, "<!Log sink accepted, captain Needa\n!>"));
		}
		// Resetting closes the logger, as the previous test's last frame shows, so the next test
		// starts with no logger running.
		Engine.Reset();
	}
}
