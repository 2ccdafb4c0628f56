/*
 * Drives the snowboard minigame through its scenes with held keys and frames stepped at a sixtieth
 * of a second. StartSlope switches off every trigger collider so scattered scenery cannot
 * interfere, and tests then Place a prefab just ahead of the rider. RunUntil checks its condition
 * before each step and once more at the end, so a condition that is already true costs no frames.
 */
using static TestScene;
using Minigames.Snowboard;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class SnowboardTests
{
	static void Start(string scene)
	{
		TestScene.Fresh();
		Engine.SceneLoader = Scenes.Load;
		Application.LoadLevel(scene);
		Engine.Step();
	}

	static void Hold(KeyCode key, int frames)
	{
		Input.SetKey(key, true);
		for (int i = 0; i < frames; i++) Engine.Step();
		Input.SetKey(key, false);
	}

	/// <summary>The slope with its scattered trees and jumps put out of the way (still wrapped, but hidden).</summary>
	static Player StartSlope()
	{
		Start(Scenes.Snowboard);
		foreach (Collider c in Object.FindObjectsOfType<Collider>())
			if (c.isTrigger)
				c.gameObject.SetActive(false);
		return Object.FindObjectOfType<Player>();
	}

	static GameObject Place(string prefab, Vector3 position)
	{
		GameObject ob = Object.Instantiate(Resources.Load<GameObject>(prefab));
		ob.transform.position = position;
		return ob;
	}

	/// <summary>Runs frames until the condition holds, at most the given seconds; true if it held.</summary>
	static bool RunUntil(System.Func<bool> done, float seconds)
	{
		for (float t = 0f; t < seconds; t += 1f / 60f)
		{
			if (done()) return true;
			Engine.Step();
		}
		// This last check covers the state after the final step.
		return done();
	}

	[Fact]
	public void ConfirmOnTheTitleLoadsTheSlope()
	{
		Start(Scenes.SnowboardTitle);
		Engine.Step();
		ScreenTitle title = Object.FindObjectOfType<ScreenTitle>();
		Assert.NotNull(title);

		Press(KeyCode.Return);

		Assert.Equal(Scenes.Snowboard, Application.loadedLevelName);
		Assert.NotNull(Object.FindObjectOfType<Player>());
		// Unity's overloaded == treats a destroyed object as null, which a plain reference check
		// would not.
		Assert.True(title == null);
	}

	[Fact]
	public void AHeldDirectionTurnsTheRiderAtItsTurnRate()
	{
		Player rider = StartSlope();
		Engine.Run(1f);

		// 180 degrees a second: a quarter second turns it 45 degrees toward the right.
		Hold(KeyCode.RightArrow, 15);
		// 15 frames at 60 a second is a quarter second, and the angle is compared to one decimal
		// place.
		Assert.Equal(45f, rider.transform.localEulerAngles.z, 1);

		// Let go, it turns back to downhill, the nearer of downhill and uphill.
		Engine.Run(1f);
		Assert.Equal(0f, rider.transform.localEulerAngles.z, 1);
		Assert.True(rider.IsOnGround());
	}

	[Fact]
	public void RidingOverAJumpLeavesTheGroundAndLands()
	{
		Player rider = StartSlope();
		Engine.Run(4f);
		// The rider moves toward -y, so a prefab 1.5 below the rider lies just ahead on its path.
		Place("Snowboard/Jump", rider.transform.position + new Vector3(0f, -1.5f, 0f));

		Assert.True(RunUntil(() => !rider.IsOnGround(), 1f));
		// Heights grow toward -z from the slope at z 0, so the smallest z seen marks the top of
		// the jump.
		float highest = 0f;
		Assert.True(RunUntil(() => { highest = Mathf.Min(highest, rider.transform.position.z); return rider.IsOnGround(); }, 1f));

		// Heights go along -z; back on the slope at z 0.
		Assert.True(highest < -0.05f);
		Assert.Equal(0f, rider.transform.position.z, 3);
	}

	[Fact]
	public void ATrickStillSpinningAtTheLandingThrowsTheRider()
	{
		Player rider = StartSlope();
		Transform board = rider.transform.Find("Gfx/Board");
		Engine.Run(4f);
		Place("Snowboard/Jump", rider.transform.position + new Vector3(0f, -1.5f, 0f));
		Assert.True(RunUntil(() => !rider.IsOnGround(), 1f));

		// The jump lasts about a quarter second; the shortest trick takes 0.4.
		Press(KeyCode.Return);
		// The board is unparented when the rider is thrown, which happens within half a second of
		// the trick starting.
		Assert.True(RunUntil(() => board.parent == null, 0.5f));
		Assert.False(rider.IsOnGround());
	}

	[Fact]
	public void AnObstacleKnocksTheRiderDownAndTheRiderGetsUp()
	{
		Player rider = StartSlope();
		Transform board = rider.transform.Find("Gfx/Board");
		Vector3 boardPos = board.localPosition;
		Engine.Run(3f);
		Place("Snowboard/Tree", rider.transform.position + new Vector3(0f, -1.5f, 0f));

		Assert.True(RunUntil(() => !rider.IsOnGround(), 1f));
		// The knockdown has already detached the board from the rider.
		Assert.Null(board.parent);

		Assert.True(RunUntil(() => rider.IsOnGround(), 8f));
		Assert.Equal("Gfx", board.parent.name);
		// Getting up puts the board back under Gfx at its starting local position.
		Assert.Equal(boardPos, board.localPosition);
	}

	[Fact]
	public void SceneryLeftBehindWrapsAheadOfTheRider()
	{
		Player rider = StartSlope();
		Engine.Run(2f);
		Transform tree = Object.FindObjectOfType<ObjectPositioner>().transform.GetChild(0);
		// At y plus 12.5 the tree lies behind the rider, at x 7, off the rider's line.
		tree.position = new Vector3(7f, rider.transform.position.y + 12.5f, 0f);

		Engine.Run(1.5f);

		// After 1.5 seconds the tree should have moved to 9 to 13 below the rider, ahead of it,
		// keeping its x.
		Assert.InRange(tree.position.y - rider.transform.position.y, -13f, -9f);
		Assert.Equal(7f, tree.position.x);
	}

	[Fact]
	public void TheMonsterWaitsItsFullCountdownThenCatchesTheRider()
	{
		Player rider = StartSlope();
		Transform monster = Object.FindObjectOfType<Monster>().transform;
		Transform board = rider.transform.Find("Gfx/Board");

		// The slope's countdown runs 3 to 10 seconds; the first wait is the whole 10.
		Engine.Run(9.97f);
		Assert.False(monster.Find("Gfx").gameObject.activeSelf);
		// The monster's graphics are still hidden at 9.97 seconds and shown by 10.07.
		Engine.Run(0.1f);
		Assert.True(monster.Find("Gfx").gameObject.activeSelf);

		// The board is hidden once the monster has caught the rider.
		Assert.True(RunUntil(() => !board.gameObject.activeSelf, 10f));
		Assert.True(Vector3.Distance(monster.position, rider.transform.position) < 3f);

		Assert.True(RunUntil(() => Application.loadedLevelName == Scenes.SnowboardTitle, 3f));
		Engine.Step();
		Assert.NotNull(Object.FindObjectOfType<ScreenTitle>());
	}

	[Fact]
	public void ThePlateBehindTheMainScenesStartFadesOutStartsTheMinigameAndEscapeReturnsWhereTheDoorPlateIsReached()
	{
		RoomScene.MainScene();
		var loaded = new List<string>();
		// The loader records each scene name, in order, before loading it.
		Engine.SceneLoader = name => { loaded.Add(name); Scenes.Load(name); };
		Transform room = Object.FindObjectOfType<LevelRoot>().CurrentRoom.transform;
		RoomAction plate = room.Find("MinigamePlate").GetComponent<RoomAction>();

		Input.SetKey(KeyCode.DownArrow, true);
		Assert.True(RunUntil(() => plate.HasFired, 2f));
		Input.SetKey(KeyCode.DownArrow, false);
		Engine.Run(0.2f);
		Assert.Equal(Scenes.Main, Application.loadedLevelName); // while the screen fades out
		Assert.True(RunUntil(() => Application.loadedLevelName == Scenes.SnowboardTitle, 1f));
		// The slope's title is reached by way of the minigame loader scene.
		Assert.Equal(new List<string> { Scenes.MinigameLoaderScene, Scenes.SnowboardTitle }, loaded);
		Engine.Step();
		Assert.NotNull(Object.FindObjectOfType<ScreenTitle>());

		Press(KeyCode.Escape);
		Engine.Run(1f);
		// After Escape the player is expected back in the main scene at (0,0,-4).
		Assert.Equal(new Vector3(0, 0, -4), Object.FindObjectOfType<PlayerSpawner>().Player.WorldPosition);
		// The plate, behind the player, starts nothing again; the door plate ahead opens the door again.
		Assert.Equal(new List<string> { Scenes.MinigameLoaderScene, Scenes.SnowboardTitle, Scenes.Main }, loaded);
		RoomAction door = Object.FindObjectOfType<LevelRoot>().CurrentRoom.transform.Find("DoorAction").GetComponent<RoomAction>();
		Input.SetKey(KeyCode.UpArrow, true);
		Assert.True(RunUntil(() => door.HasFired, 3f));
		Input.SetKey(KeyCode.UpArrow, false);
	}
}
