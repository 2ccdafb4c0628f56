using UnityEngine;
using Xunit;
using static TestScene;

/// <summary>The jobs the shipped data gives the main scene, reached from the title as a player reaches them.</summary>
[Collection("engine")]
public class ShippedDataTests
{
	/// <summary>Clears the engine, the loaded assets and the game's once-a-process setup, so the next start reads the current data folder.</summary>
	internal static void Restart()
	{
		Engine.Reset();
		Resources.ClearCache();
		Statics.Clear(typeof(DataFileIO), "current");
		Statics.Clear(typeof(StartMenu), "isInited");
	}

	/// <summary>Starts the game afresh at the title, with its saves in the current data folder, and confirms into the main scene.</summary>
	internal static Entity Start()
	{
		Restart();
		Engine.SceneLoader = Scenes.Load;
		Application.LoadLevel(Scenes.Title);
		Steps(2);
		TestScene.Press(KeyCode.Return);
		Steps(2);
		return Object.FindObjectOfType<PlayerSpawner>().Player;
	}

	static string KeyCounter()
	{
		CounterOverlay counter = Object.FindObjectOfType<CounterOverlay>();
		return counter != null ? counter.GetComponentInChildren<BetterTextMesh>().Text : null;
	}

	[Fact]
	public void KillingTheGruntUnlocksItsAchievementOnceAndDropsAKeyThatRaisesTheKeyCounter()
	{
		TestScene.Fresh();
		Statics.Clear(typeof(AchievementListener), "instance");
		using (var log = new LogCapture())
		{
			Entity player = Start();
			TestScene.Press(KeyCode.RightArrow, 30);
			TestScene.Press(KeyCode.UpArrow, 30);
			Steps(120);
			for (int i = 0; i < 3; i++)
			{
				TestScene.Press(KeyCode.X);
				Steps(40);
			}
			Assert.Single(log.Lines.FindAll(l => l == "Log: Hello we unlocked GruntDefeated"));
			Item key = Assert.Single(Object.FindObjectsOfType<Item>());
			Assert.Equal("Key(Clone)", key.name);
			Assert.Null(KeyCounter());

			TestScene.Press(KeyCode.RightArrow, 15);
			TestScene.Press(KeyCode.UpArrow, 15);
			Assert.Equal(1, player.GetStateVariable("keys"));
			Assert.Equal("1", KeyCounter());
			Assert.False(key.gameObject.activeSelf);
		}
	}

	[Fact]
	public void ThePlayersKeysAreSavedOnQuitAndBackAfterARestart()
	{
		TestScene.Fresh();
		Start().SetStateVariable("keys", 2);
		Engine.Quit();

		Entity player = Start();
		Assert.Equal(2, player.GetStateVariable("keys"));
		Engine.Step();
		Assert.Equal("2", KeyCounter());
	}
}
