/*
 * Builds small camera scenes, advances the engine with Engine.Step or Engine.Run, and checks the
 * resulting transforms, callbacks and renderer flags. Where settings matter, objects are created
 * inactive, their fields filled by name through TestScene.Set, and only then activated, so each
 * component wakes with its settings in place. Most tests start from TestScene.Fresh, while the
 * main-scene test builds its world through RoomScene.MainScene. Followers and shakers are found
 * again through static lookups by tag or id. The "engine" xUnit collection keeps xUnit from
 * running these tests in parallel with each other.
 */
using UnityEngine;
using Xunit;

[Collection("engine")]
public class CameraTests
{
	/// <summary>The camera rig a level holds: a container with a follower, and the camera with its shaker below it.</summary>
	static FollowTransform Rig(Transform target, Vector3 look)
	{
		GameObject rig = new GameObject("CameraRig");
		// Activation waits until the follower's tag, target and look are set and the camera child
		// with its shaker is attached, so the rig's components wake with all of them present.
		rig.SetActive(false);
		rig.AddComponent<CameraContainer>();
		FollowTransform follow = rig.AddComponent<FollowTransform>();
		TestScene.Set(follow, "_followerTag", "Player");
		TestScene.Set(follow, "_target", target);
		TestScene.Set(follow, "_look", look);
		GameObject cam = new GameObject("Main Camera");
		// Passing false keeps the camera at the rig's origin, which the shake test treats as its
		// rest position.
		cam.transform.SetParent(rig.transform, false);
		cam.AddComponent<Camera>();
		TestScene.Set(cam.AddComponent<CameraShaker>(), "_id", "Main");
		rig.SetActive(true);
		return follow;
	}

	[Fact]
	public void TheCameraFollowsItsTargetFacingAlongItsLookAndDrawsTowardASecondTarget()
	{
		TestScene.Fresh();
		Transform player = new GameObject("Player").transform;
		FollowTransform follow = Rig(player, new Vector3(0, -10, 10));
		player.position = new Vector3(4, 0, 2);
		Engine.Step();
		// The rig sits at the target minus the look, (4,0,2) - (0,-10,10) = (4,10,-8), and faces
		// along the look, whose direction is (0,-1,1).
		Fx.Near(new Vector3(4, 10, -8), follow.transform.position);
		Fx.Near(new Vector3(0, -1, 1).normalized, follow.transform.forward);

		// A target object pulls the view halfway, and lets go when it is disabled.
		GameObject chest = new GameObject("Chest");
		chest.SetActive(false);
		chest.transform.position = new Vector3(8, 0, 2);
		FollowTransformTarget pull = chest.AddComponent<FollowTransformTarget>();
		TestScene.Set(pull, "_follower", "Player");
		TestScene.Set(pull, "_mu", 0.5f);
		chest.SetActive(true);
		Engine.Step();
		// Halfway from the player at (4,0,2) to the chest at (8,0,2) is (6,0,2), and minus the
		// look that puts the rig at (6,10,-8).
		Fx.Near(new Vector3(6, 10, -8), follow.transform.position);
		chest.SetActive(false);
		Engine.Step();
		// A single step after the chest is disabled, the rig is back at (4,10,-8).
		Fx.Near(new Vector3(4, 10, -8), follow.transform.position);
		// The rig is found by the "Player" tag set in Rig; a tag no follower has, asked with
		// false, gives null.
		Assert.Same(follow, FollowTransform.GetFollower("Player", true));
		Assert.Null(FollowTransform.GetFollower("Other", false));
	}

	[Fact]
	public void InTheMainSceneTheCameraFollowsTheSpawnedPlayerAndTheLevelMusicPlays()
	{
		Entity player = RoomScene.MainScene();
		FollowTransform follow = Object.FindObjectOfType<FollowTransform>();
		Assert.Same(follow, FollowTransform.GetFollower("Main", true));
		Assert.Equal("Main Camera", Camera.main.name);

		player.transform.position = new Vector3(3, 0, 2);
		Engine.Step();
		// Player minus rig, (3,0,2) - (3,8,-4), shows the main scene's look is (0,-8,6).
		Fx.Near(new Vector3(3, 8, -4), follow.transform.position);
		// The level camera keeps the followed point inside the player's room until told not to.
		Transform far = new GameObject("Far").transform;
		far.position = new Vector3(43, 0, 2);
		follow.SetSecondTarget(far, 0.5f);
		Engine.Step();
		// The halfway point between (3,0,2) and (43,0,2) would be at x = 23; here the followed
		// point is held at x = 10.
		Fx.Near(new Vector3(10, 8, -4), follow.transform.position);
		follow.GetComponent<LevelCamera>().CancelConstrain(true);
		Engine.Step();
		// With the constraint cancelled, the rig reaches the full halfway point, (3 + 43) / 2 =
		// 23, within one step.
		Fx.Near(new Vector3(23, 8, -4), follow.transform.position);
		Assert.Equal("Field", MusicPlayer.Instance.CurrentSong.SongName);
		Assert.Same(MusicPlayer.Instance.CurrentSong, MusicSelector.Instance.CurrentSong(Resources.Load<MusicLayer>("Music/LevelLayer")));
	}

	[Fact]
	public void ACameraTrackZoomsAndLocksTheFollowerAlongItsSegment()
	{
		TestScene.Fresh();
		Transform player = new GameObject("Player").transform;
		FollowTransform follow = Rig(player, new Vector3(0, -10, 10));
		GameObject track = new GameObject("Track");
		Transform start = new GameObject("Start").transform, end = new GameObject("End").transform;
		start.SetParent(track.transform, false);
		end.SetParent(track.transform, false);
		// Start keeps the track's origin, so the segment runs from (0,0,0) to (10,0,0) and a
		// player at x = 4 is 0.4 along it.
		end.localPosition = new Vector3(10, 0, 0);
		CameraTrack ct = track.AddComponent<CameraTrack>();
		TestScene.Set(ct, "_followerTag", "Player");
		TestScene.Set(ct, "_start", start);
		TestScene.Set(ct, "_end", end);
		TestScene.Set(ct, "_curve", AnimationCurve.Linear(0, 0, 1, 1));
		TestScene.Set(ct, "_endZoomScale", 0.5f);
		TestScene.Set(ct, "_lockToTrack", true);

		// 4 along a 10 long track: the look shrinks to 0.8 of its length and the view sits on the track.
		player.position = new Vector3(4, 0, 3);
		Engine.Step();
		Engine.Step();
		// 0.8 of the look (0,-10,10) is (0,-8,8); the player's point held onto the track is
		// (4,0,0), dropping its z of 3, so the rig sits at (4,0,0) - (0,-8,8) = (4,8,-8).
		Fx.Near(new Vector3(4, 8, -8), follow.transform.position);
	}

	[Fact]
	public void AShakeOffsetsTheCameraForItsTimeAndAContinuousOneUntilStopped()
	{
		TestScene.Fresh();
		Transform player = new GameObject("Player").transform;
		FollowTransform follow = Rig(player, new Vector3(0, -10, 10));
		Transform cam = follow.transform.Find("Main Camera");
		CamShakeEffect shake = Fx.Prefab<CamShakeEffect>("Shake", "_shakerId", "Main", "_time", 0.5f, "_freq", 3f, "_amp", 0.2f);
		Engine.Step();

		EffectFactory.Instance.PlayQuickEffect(shake, Vector3.zero, null);
		float most = 0f;
		for (int i = 0; i < 25; i++)
		{
			Engine.Step();
			most = Mathf.Max(most, cam.localPosition.magnitude);
			// No frame of the first 25 moves the camera more than 0.2 * 1.9 = 0.38 from its rest
			// position.
			Assert.True(cam.localPosition.magnitude <= 0.2f * 1.9f);
		}
		// At least one of those frames moved it more than 0.05, so the shake did run.
		Assert.True(most > 0.05f);
		Engine.Run(0.2f);
		// Assert.Equal compares through Vector3.Equals, which is exact per component, so the
		// offset must be fully zero rather than within the tolerance that == allows.
		Assert.Equal(Vector3.zero, cam.localPosition);

		CameraShaker.ShakeTag tag = CameraShaker.GetShakerById("Main").StartContShake(3f, 0.2f);
		Engine.Run(1f);
		Assert.NotEqual(Vector3.zero, cam.localPosition);
		// Scaling the running shake to 0 already returns the camera to exactly zero, before Stop
		// is called.
		tag.SetScale(0f);
		Engine.Step();
		Assert.Equal(Vector3.zero, cam.localPosition);
		tag.Stop();
		Engine.Step();
		Assert.Equal(Vector3.zero, cam.localPosition);
		cam.gameObject.SetActive(false);
		// Deactivating the camera's object takes its shaker out of the lookup by id, so asking
		// with true gives null.
		Assert.Null(CameraShaker.GetShakerById("Main", true));
	}

	[Fact]
	public void AVisibilityTrackerReportsAPointInFrontAsVisibleAndOneBehindAsNot()
	{
		TestScene.Fresh();
		Camera cam = new GameObject("Main Camera").AddComponent<Camera>();
		bool? front = null, behind = null;
		CameraVisibility.RegVisiblityTracker("Main Camera", new Vector3(0, 0, 10), 0.5f, (c, v) => front = v);
		CameraVisibility.RegVisiblityTracker("Main Camera", new Vector3(0, 0, -10), 0.5f, (c, v) => behind = v);
		// The camera sits at the origin facing +Z, so (0,0,10) lies in front and (0,0,-10) behind.
		Engine.Step();
		Assert.True(front);
		// After one step the tracker for the point behind has not called back at all, so starting
		// out unseen raises no callback.
		Assert.Null(behind);

		// Turning 180 degrees about Y faces the camera toward -Z; each callback then runs with its
		// new state.
		cam.transform.rotation = Quaternion.Euler(0, 180, 0);
		Engine.Step();
		Assert.False(front);
		Assert.True(behind);
	}

	/// <summary>Notes, while the camera renders, whether a renderer is drawn.</summary>
	class RenderProbe : MonoBehaviour
	{
		/// <summary>
		/// Must be set before the camera renders, or OnPreRender throws a NullReferenceException.
		/// </summary>
		public Renderer watched;
		public bool? drawnWhileRendering;
		void OnPreRender() { drawnWhileRendering = watched.enabled; }
	}

	[Fact]
	public void AMirrorCameraReflectsItsViewAndLeavesOutWhatIsBelowItsPlane()
	{
		TestScene.Fresh();
		Camera plain = new GameObject("Plain").AddComponent<Camera>();
		GameObject mirrorObj = new GameObject("Mirror");
		Camera mirror = mirrorObj.AddComponent<Camera>();
		mirrorObj.AddComponent<MirrorCam>();
		// Both cameras share one position, so any difference between their views comes from the
		// mirror alone.
		plain.transform.position = mirror.transform.position = new Vector3(0, 2, -5);
		MeshRenderer under = new GameObject("Under").AddComponent<MeshRenderer>();
		under.transform.position = new Vector3(0, -1, 0);
		under.gameObject.AddComponent<MirrorIgnoreObject>();
		MeshRenderer over = new GameObject("Over").AddComponent<MeshRenderer>();
		over.transform.position = new Vector3(0, 1, 0);
		over.gameObject.AddComponent<MirrorIgnoreObject>();
		RenderProbe probeUnder = mirrorObj.AddComponent<RenderProbe>();
		probeUnder.watched = under;
		RenderProbe probeOver = mirrorObj.AddComponent<RenderProbe>();
		probeOver.watched = over;

		mirror.Render();
		// During the render the object below the plane is switched off and the one above stays on;
		// afterward the one below is enabled again.
		Assert.False(probeUnder.drawnWhileRendering);
		Assert.True(probeOver.drawnWhileRendering);
		Assert.True(under.enabled);
		// The mirror sees (1,3,2) where the plain camera sees (1,-3,2), the same point with y
		// negated, so its view is reflected across the plane y = 0.
		Fx.Near(plain.worldToCameraMatrix.MultiplyPoint3x4(new Vector3(1, -3, 2)), mirror.worldToCameraMatrix.MultiplyPoint3x4(new Vector3(1, 3, 2)));
		// Rendering again reflects once, not twice.
		mirror.Render();
		Fx.Near(plain.worldToCameraMatrix.MultiplyPoint3x4(new Vector3(1, -3, 2)), mirror.worldToCameraMatrix.MultiplyPoint3x4(new Vector3(1, 3, 2)));
	}
}
