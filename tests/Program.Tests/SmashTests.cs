using UnityEngine;
using Xunit;

[Collection("engine")]
public class SmashTests
{
	/// <summary>The brawler's arena, run until both players stand on the floor.</summary>
	static SmashPawn[] StartArena()
	{
		TestScene.Fresh();
		Engine.SceneLoader = Scenes.Load;
		Application.LoadLevel(Scenes.Smash);
		Engine.Step();
		Engine.Run(0.2f);
		return new[] { GameObject.Find("Player1").GetComponent<SmashPawn>(), GameObject.Find("Player2").GetComponent<SmashPawn>() };
	}

	static float Hold(KeyCode key, float seconds, Transform watch)
	{
		float top = watch.position.y;
		Input.SetKey(key, true);
		for (float t = 0f; t < seconds; t += 1f / 60f)
		{
			Engine.Step();
			top = Mathf.Max(top, watch.position.y);
		}
		Input.SetKey(key, false);
		return top;
	}

	[Fact]
	public void TwoPlayersMoveJumpAndHitEachOther()
	{
		SmashPawn[] p = StartArena();
		Assert.True(p[0].grounded && p[1].grounded);

		// The first player's left arrow is key 4, which runs along +x, toward the second player:
		// leftward as the arena's camera, turned to look along -z, sees it.
		Camera cam = Object.FindObjectOfType<SmashUpdate>().Cam;
		Vector3 seen = cam.WorldToViewportPoint(p[0].transform.position);
		Input.SetKey(KeyCode.LeftArrow, true);
		while (p[0].transform.position.x < 0.9f && Time.time < 2f) Engine.Step();
		Input.SetKey(KeyCode.LeftArrow, false);
		Engine.Run(0.3f);
		Assert.InRange(p[0].transform.position.x, 1f, 1.6f);
		Vector3 now = cam.WorldToViewportPoint(p[0].transform.position);
		Assert.True(now.x < seen.x && now.z > 0f);

		float top = Hold(KeyCode.W, 1f, p[1].transform);
		Engine.Run(0.5f);
		Assert.InRange(top, 1f, 2f);
		Assert.Equal(0f, p[1].transform.position.y, 2);
		Assert.True(p[1].grounded);

		float before = p[1].transform.position.x;
		Hold(KeyCode.Keypad1, 0.05f, p[0].transform);
		Engine.Run(0.1f);
		Assert.Equal(8, p[1].damage);
		Assert.True(p[1].GetComponentInChildren<Animation>().IsPlaying("hurt"));
		Engine.Run(0.5f);
		Assert.True(p[1].transform.position.x > before + 1f);
		Assert.Equal(0, p[0].damage);
	}

	[Fact]
	public void WallsStopAPawnFacingEitherWay()
	{
		SmashPawn[] p = StartArena();

		// D is key 6: the second player runs along -x, facing left (mirrored), into the wall at -x.
		Hold(KeyCode.D, 2.5f, p[1].transform);
		Assert.Equal(1, p[1].dir);
		Assert.InRange(p[1].transform.position.x, -5.71f, -5.4f);
		Assert.True(p[1].grounded);

		Hold(KeyCode.A, 3.5f, p[1].transform);
		Assert.Equal(0, p[1].dir);
		Assert.InRange(p[1].transform.position.x, 5.4f, 5.71f);
	}

	[Fact]
	public void ASecondJumpNeedsTheKeyPressedAgainAndThereIsNoThird()
	{
		SmashPawn[] p = StartArena();
		Transform t = p[1].transform;

		float held = Hold(KeyCode.W, 0.25f, t);
		Assert.Equal(1, p[1].jumps);
		Engine.Step();
		float again = Hold(KeyCode.W, 0.1f, t);
		Assert.Equal(2, p[1].jumps);
		Assert.True(p[1].spinJump);
		Engine.Step();
		Hold(KeyCode.W, 0.1f, t);
		Assert.Equal(2, p[1].jumps);
		Assert.True(again > held);
	}
}
