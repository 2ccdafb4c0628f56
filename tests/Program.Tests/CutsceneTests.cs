/*
 * Builds cutscenes from JSON text through GuiWidgetTests.Spawn and drives them either with
 * Engine.Run and Engine.Step or directly with SetFrame. The tests check that position, colour,
 * sprite, sound and spline keys follow the animator's time, that a skip press fires the end event,
 * and that the end event loads its scene. In these tests, the frame rate is numFrames divided by
 * the clip's length: 100 frames over 10 seconds gives 10 frames a second. Engine.SceneLoader is
 * swapped for a lambda that records each scene name, so loads can be checked without leaving the
 * test scene.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static EntityScene;
using static RoomScene;

[Collection("engine")]
public class CutsceneTests
{
	/// <summary>A cutscene whose animator's clip runs numFrames over the given seconds, with the scene's objects as children.</summary>
	static string Scene(string cutscene, float seconds, int numFrames, string fields, string children)
	{
		// The placeholder words are replaced in order. FIELDS and CHILDREN go last, so caller text
		// put in by earlier replacements is not rescanned by them.
		return """
		{"type": "GameObject", "name": "Cutscene",
		 "components": [
		   {"type": "Animator", "fields": {"_states": [{"type": "AnimationClip", "name": "Play", "fields": {"length": SECONDS}}]}},
		   {"type": "CUTSCENE", "fields": {"animator": {"ref": ""}, "numFrames": FRAMES, FIELDS}}],
		 "children": [CHILDREN]}
		""".Replace("CUTSCENE", cutscene).Replace("SECONDS", seconds.ToString()).Replace("FRAMES", numFrames.ToString())
			.Replace("FIELDS", fields).Replace("CHILDREN", children);
	}

	static string Sprites(string name, int count)
	{
		var sprites = new List<string>();
		// Names run from name_0 to name_(count-1), so Sprites("Raft", 5) gives Raft_0 to Raft_4.
		for (int i = 0; i < count; i++) sprites.Add("{\"type\": \"Sprite\", \"name\": \"" + name + "_" + i + "\"}");
		return string.Join(", ", sprites);
	}

	static string Shown(GameObject scene, string sprite)
	{
		Sprite s = scene.transform.Find(sprite).GetComponent<SpriteRenderer>().sprite;
		// Returns null when the renderer shows no sprite.
		return s != null ? s.name : null;
	}

	[Fact]
	public void KeysFollowTheAnimatorsTimeAndASkipFiresTheEndEventWhichLoadsTheSceneAtItsDoor()
	{
		TestScene.Fresh();
		var loaded = new List<string>();
		// The loader records the name and then builds the Beach scene with its Shore door, so the
		// player can be placed at that door once the end event runs.
		Engine.SceneLoader = name => { loaded.Add(name); DoorScene("Beach", "Shore", new Vector3(3, 0, 2), Vector3.forward); };
		// 10 frames a second; the key group runs from frame 20 and its keys count from there.
		GameObject scene = GuiWidgetTests.Spawn(Scene("CutsceneBase", 10, 100, """
		  "_endEvent": "ToShore", "_input": {"asset": "Input/Main"}, "_skipButtons": [{"asset": "Input/Cancel"}],
		  "_baseGroups": [{"ref": "Keys", "component": "CursceneKeyEvent"}]
		""", """
		  {"name": "Raft", "components": [{"type": "SpriteRenderer"}, {"type": "CutsceneSprite", "fields": {"sprites": [SPRITES]}}]},
		  {"name": "Keys", "components": [{"type": "CursceneKeyEvent", "fields": {"_start": 20, "_end": 60, "_children": [
		      {"ref": "Keys/Slide", "component": "CutsceneKeyPos"}, {"ref": "Keys/Fade", "component": "CutsceneKeyColor"},
		      {"ref": "Keys/Frames", "component": "CutsceneKeySprite"}, {"ref": "Keys/Splash", "component": "CutsceneKeySound"},
		      {"ref": "Keys/Flight", "component": "CutsceneKeyDelegate"}]}}],
		   "children": [
		     {"name": "Slide", "components": [{"type": "CutsceneKeyPos", "fields": {"_target": {"ref": "Raft"}, "_start": 0, "_end": 20, "_endPos": [4, 0, 0]}}]},
		     {"name": "Fade", "components": [{"type": "CutsceneKeyColor", "fields": {"_sprite": {"ref": "Raft"}, "_start": 0, "_end": 20,
		       "_gradient": {"colorKeys": [{"color": [0, 0, 0], "time": 0}, {"color": [1, 1, 1], "time": 1}]}}}]},
		     {"name": "Frames", "components": [{"type": "CutsceneKeySprite", "fields": {"_sprite": {"ref": "Raft"}, "_start": 0, "_end": 20, "_maxFrame": 4}}]},
		     {"name": "Splash", "components": [{"type": "CutsceneKeySound", "fields": {"_atFrame": 6}}]},
		     {"name": "Flight", "components": [{"type": "CutsceneKeyDelegate", "fields": {"_targets": [{"ref": "Keys/Flight/Gull", "component": "CutsceneKeySpline"}]}}],
		      "children": [{"name": "Gull", "components": [{"type": "CutsceneKeySpline", "fields": {"_start": 0, "_end": 20, "_endPos": [0, 2, 0]}}]}]}
		   ]},
		  {"name": "ToShore", "components": [{"type": "CutsceneEventLoadScene", "fields": {"_scene": "Beach", "_targetDoor": "Shore"}}]}
		""".Replace("SPRITES", Sprites("Raft", 5))));
		TestScene.Set(scene.transform.Find("Keys/Splash").GetComponent<CutsceneKeySound>(), "_sound", Fx.Sound("splash", 1f));
		Transform raft = scene.transform.Find("Raft");

		Engine.Run(3.25f, 0.25f); // frame 30: halfway through the keys, frames passing 2.5 at a time
		// Ten frames into the group's window, the Slide key (frames 0 to 20, ending at (4, 0, 0))
		// is halfway along, which gives (2, 0, 0).
		Assert.Equal(new Vector3(2, 0, 0), raft.localPosition);
		// The key moves its target, the Raft, and not its own object.
		Assert.Equal(Vector3.zero, scene.transform.Find("Keys/Slide").localPosition);
		Assert.Equal(0.5f, raft.GetComponent<SpriteRenderer>().color.g, 3);
		// Halfway through 0 to 20 with a _maxFrame of 4 gives sprite index 2.
		Assert.Equal("Raft_2", Shown(scene, "Raft"));
		// The delegate key hands its time to the Gull spline, which is likewise halfway to (0, 2,
		// 0).
		Assert.Equal(new Vector3(0, 1, 0), scene.transform.Find("Keys/Flight/Gull").localPosition);
		Assert.Single(Fx.Playing("splash")); // at frame 26, which no update landed on

		// Escape is held for exactly one step and then released.
		Input.SetKey(KeyCode.Escape, true);
		Engine.Step(0.25f);
		Input.SetKey(KeyCode.Escape, false);
		// The raft's position is recorded just after the skip, so the run that follows can show
		// that no key moves it again.
		Vector3 skippedAt = raft.localPosition;
		Engine.Run(1f, 0.25f);
		Assert.Equal(new[] { "Beach" }, loaded);
		// The player is placed at the Shore door's position given in the loader.
		Assert.Equal(new Vector3(3, 0, 2), Object.FindObjectOfType<PlayerSpawner>().Player.WorldPosition);
		Assert.Equal(skippedAt, raft.localPosition); // nothing plays after the end
	}

	[Fact]
	public void TheIntroPlaysItsSpritesSoundsAndCameraAndFadesIntoTheLevelAtItsEnd()
	{
		TestScene.Fresh();
		var loaded = new List<string>();
		Engine.SceneLoader = loaded.Add;
		GameObject fader = (GameObject)Object.Instantiate(Resources.Load<GameObject>("Overlays/ScreenFader"));
		fader.name = "ScreenFader";
		// 50 frames a second; the intro ends at frame 1300.
		GameObject scene = GuiWidgetTests.Spawn(Scene("CutsceneIntro", 26, 1300, """
		  "_endEvent": "ToLevel", "cam": {"ref": "Camera"}, "seaSound": {"ref": "Sea"},
		  "_input": {"asset": "Input/Main"}, "_skipButtons": [{"asset": "Input/Cancel"}]
		""", """
		  {"name": "Camera", "components": [{"type": "Camera"}]},
		  {"name": "Sea", "components": [{"type": "AudioSource", "fields": {"clip": {"type": "AudioClip", "fields": {"_samples": 2646000}}}}]},
		  {"name": "Crash", "components": [{"type": "AudioSource", "fields": {"clip": {"type": "AudioClip", "fields": {"_samples": 88200}}}}]},
		  {"name": "Smash", "components": [{"type": "SpriteRenderer"}, {"type": "CutsceneSprite", "fields": {"sprites": [SPRITES],
		    "_asyncSprites": [{"resource": "Cutscenes/Intro/Smash_2"}, {"resource": "Cutscenes/Intro/Smash_3"}]}}]},
		  {"name": "ToLevel", "components": [{"type": "CutsceneEventLoadScene", "fields": {"_scene": "Main", "_fadeEffect": {"asset": "Fades/Quit"}}}]}
		""".Replace("SPRITES", Sprites("Smash", 2))));
		Transform cam = scene.transform.Find("Camera");
		AudioSource sea = scene.transform.Find("Sea").GetComponent<AudioSource>();

		Engine.Step(0.25f);
		// A single step already puts the camera at its starting position and starts the sea sound.
		Assert.Equal(new Vector3(0, 0, -18.1f), cam.position);
		Assert.True(sea.isPlaying);
		Engine.Run(15.5f, 0.25f); // to frame 775, past the crash
		Assert.False(sea.isPlaying);
		Assert.True(scene.transform.Find("Crash").GetComponent<AudioSource>().isPlaying);
		// The inline sprites are only Smash_0 and Smash_1, so Smash_3 can only have come from the
		// resource paths in _asyncSprites.
		Assert.Equal("Smash_3", Shown(scene, "Smash")); // loaded from its path
		Assert.Equal(new Vector3(19.47f, 0, -18.1f), cam.position);

		Engine.Run(10.5f, 0.25f); // to frame 1300
		// Reaching the last frame does not load Main at once, because the _fadeEffect darkens the
		// screen first.
		Assert.Empty(loaded); // the screen fades out first
		Material screen = fader.transform.Find("screen").GetComponent<Renderer>().material;
		Engine.Step(0.1f);
		// The alpha is read before the skip press, so the check that follows can show that the
		// fade kept rising.
		float dark = screen.color.a;
		TestScene.Press(KeyCode.Escape); // a skip press after the end changes nothing
		Assert.True(screen.color.a > dark, "the fade goes on instead of starting again");
		Engine.Run(1f, 0.25f);
		Assert.Equal(new[] { "Main" }, loaded);
	}

	[Fact]
	public void AKeyGroupRunsOnlyInItsWindowAndKeysClampRepeatAndFollowTheirCurve()
	{
		// At 10 frames a second, the group's window of frames 10 to 20 is one second of the clip.
		TestScene.Fresh();
		CutsceneBase cutscene = GuiWidgetTests.Spawn(Scene("CutsceneBase", 10, 100, """
		  "_baseGroups": [{"ref": "Group", "component": "CursceneKeyEvent"}, {"ref": "Frames", "component": "CutsceneKeySprite"},
		    {"ref": "Fade", "component": "CutsceneKeyColor"}]
		""", """
		  {"name": "Group", "components": [{"type": "CursceneKeyEvent", "fields": {"_start": 10, "_end": 20, "_children": [
		      {"ref": "Group/Local", "component": "CutsceneKeyPos"}, {"ref": "Group/Abs", "component": "CutsceneKeyPos"}]}}],
		   "children": [
		     {"name": "Local", "components": [{"type": "CutsceneKeyPos", "fields": {"_start": 0, "_end": 10, "_endPos": [10, 0, 0]}}]},
		     {"name": "Abs", "components": [{"type": "CutsceneKeyPos", "fields": {"_absFrame": true, "_start": 0, "_end": 100, "_endPos": [100, 0, 0]}}]}]},
		  {"name": "Frames", "components": [{"type": "SpriteRenderer"}, {"type": "CutsceneSprite", "fields": {"sprites": [SPRITES]}},
		    {"type": "CutsceneKeySprite", "fields": {"_start": 0, "_end": 4, "_maxFrame": 4, "_repeat": true}}]},
		  {"name": "Fade", "components": [{"type": "SpriteRenderer"}, {"type": "CutsceneKeyColor", "fields": {"_sprite": {"ref": "Fade"}, "_start": 0, "_end": 4,
		    "_gradient": {"colorKeys": [{"color": [0, 0, 0], "time": 0}, {"color": [1, 1, 1], "time": 1}]},
		    "_curve": {"keys": [{"time": 0, "value": 1, "outTangent": -1}, {"time": 1, "value": 0, "inTangent": -1}]}}}]}
		""".Replace("SPRITES", Sprites("Frame", 5)))).GetComponent<CutsceneBase>();
		Engine.Step();
		Transform group = cutscene.transform.Find("Group");
		SpriteRenderer fade = cutscene.transform.Find("Fade").GetComponent<SpriteRenderer>();

		// At frame 1 the fade key is a quarter through its frames 0 to 4. The curve maps 0.25 to
		// 0.75, and the black-to-white gradient then gives a green of 0.75.
		cutscene.SetFrame(1);
		Assert.False(group.gameObject.activeSelf);
		Assert.Equal(0.75f, fade.color.g, 3); // t 0.25 through the reversed curve
		cutscene.SetFrame(15);
		Assert.True(group.gameObject.activeSelf);
		// The Local key counts from the group's start, so frame 15 is its frame 5 of 10, halfway
		// to (10, 0, 0).
		Fx.Near(new Vector3(5, 0, 0), group.Find("Local").localPosition);
		// The Abs key uses the absolute frame: 15 of 100 along the way to (100, 0, 0) gives (15,
		// 0, 0).
		Fx.Near(new Vector3(15, 0, 0), group.Find("Abs").localPosition);
		Assert.Equal("Frame_3", Shown(cutscene.gameObject, "Frames")); // frame 15 wraps to 3
		cutscene.SetFrame(20);
		// The group's window does not include frame 20, so the group is switched off there.
		Assert.False(group.gameObject.activeSelf);
		// The Local key is not moved once its group is off, so it keeps its frame-15 position.
		Fx.Near(new Vector3(5, 0, 0), group.Find("Local").localPosition);

		cutscene.SetFrame(6);
		// The repeating sprite key wraps its 4 frames, so frame 6 shows index 2.
		Assert.Equal("Frame_2", Shown(cutscene.gameObject, "Frames"));
		Assert.Equal(0.75f, fade.color.g, 3); // past its end a key that does not repeat stays as it was
	}
}
