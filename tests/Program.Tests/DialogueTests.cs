/*
 * Plays the Intro dialogue asset in several ways. A room trigger's observer pauses the game, shows
 * each line on a Return press, sends the intro's game events and runs its next observers when the
 * dialogue ends. The same happens on the main scene's overlay camera. The tests also cover the
 * setting that hides cutscenes, presses made before the text is in, and fast fires. The saved
 * outfit value can switch portraits and texts through the controller's replacements. Fresh resets
 * the shared game-event instance and records the events it sends, which the tests then compare.
 */
using static TestScene;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static EntityScene;
using static RoomScene;

[Collection("engine")]
public class DialogueTests
{
	const string FirstLine = "Ugh, what a storm. The raft is in pieces, the map is soaked through, and I have no idea which island";

	/// <summary>A fresh engine with the overlay camera the dialogue window sits on, and the events the
	/// intro dialogue sends, listed as they come.</summary>
	static List<string> Fresh()
	{
		TestScene.Fresh();
		// Clearing the static instance makes the Instance used below a new one, so listeners from
		// earlier tests do not log into this test's list.
		Statics.Clear(typeof(GenericGameEvents), "instance");
		new GameObject("OverlayCamera").AddComponent<Camera>().orthographic = true;
		var sent = new List<string>();
		// Each lambda logs the event name of its own loop pass, since a foreach variable is
		// captured separately for every pass.
		foreach (string ev in new[] { "intro-wake", "intro-answer" })
			GenericGameEvents.Instance.AddListener(ev, data => sent.Add(ev));
		return sent;
	}

	static Dialogue Intro()
	{
		return Resources.Load<Dialogue>("Dialogue/Intro");
	}

	/// <summary>The observer playing the intro when the trigger fires, then hiding the door.</summary>
	static DummyTrigger TalkInRoom(GameObject door, out DialogueEventObserver talk)
	{
		LevelRoom room = Room(Level(), "Room", Vector3.zero);
		GameObject go = Obj(room, "Talk", Vector3.zero);
		DummyAction action = go.AddComponent<DummyAction>();
		// The chain runs from the trigger to the action, then to the dialogue observer and, once
		// the dialogue ends, to the opener that hides the door.
		DummyTrigger trigger = Add<DummyTrigger>(go, "_targets", new RoomAction[] { action });
		DisableEventObserver opener = Add<DisableEventObserver>(go, "_objectsToDisable", new[] { door });
		talk = Add<DialogueEventObserver>(go, "_action", action, "_controller", Resources.Load<DialogueController>("Dialogue/Controller"),
			"_dialogue", Intro(), "_next", new RoomEventObserver[] { opener });
		go.SetActive(true);
		Engine.Step();
		// The room is activated only after one step with the object active.
		room.Activate();
		return trigger;
	}

	static string Line(DialogueObjects window, string path = "Text/Line")
	{
		return window.transform.Find(path).GetComponent<BetterTextMesh>().Text;
	}

	/// <summary>The portrait in slot i (Left, Right, Left2, Right2, ...), after the window's text and fader.</summary>
	static Transform Portrait(DialogueObjects window, int i)
	{
		return window.transform.GetChild(2 + i);
	}

	static Material PortraitMaterial(DialogueObjects window, int i)
	{
		return Portrait(window, i).Find("Color").GetComponent<Renderer>().sharedMaterial;
	}

	[Fact]
	public void ADialogueObserverPausesShowsEachLineAndEntryOnEveryPressAndFiresItsNextObserversAtTheEnd()
	{
		List<string> sent = Fresh();
		GameObject door = new GameObject("Door");
		DummyTrigger trigger = TalkInRoom(door, out _);

		trigger.Fire();
		Assert.True(ObjectUpdater.Instance.IsPaused());
		DialogueObjects window = Object.FindObjectOfType<DialogueObjects>();
		// The 60 steps give the window time to fade in and show its text.
		Steps(60);
		Assert.Equal(FirstLine, Line(window));
		Assert.Equal("Nia", Line(window, "Text/NamePlate/Name"));
		Assert.Same(Resources.Load<Texture2D>("Dialogue/hero/hero_talk_color"), PortraitMaterial(window, 0).GetTexture("_MainTex"));
		Assert.Same(Resources.Load<Texture2D>("Dialogue/guide/guide_talk_outline"), PortraitMaterial(window, 1).GetTexture("_OutlineTex"));
		Assert.False(Portrait(window, 2).gameObject.activeSelf);
		// A red of 1 marks the speaker, and 0.7 marks the dimmed portrait.
		Assert.Equal(1f, PortraitMaterial(window, 0).color.r, 3); // the speaker lit, the other dimmed
		Assert.Equal(0.7f, PortraitMaterial(window, 1).color.r, 3);
		Assert.Equal(new[] { "intro-wake" }, sent);

		Press(KeyCode.Return);
		// The first press shows the rest of the long first line, and no new event is sent.
		Assert.Equal("this is supposed to be.", Line(window));
		Assert.Equal(new[] { "intro-wake" }, sent);

		// This press moves to the next entry, which sends intro-answer; the door stays visible
		// until the dialogue ends.
		Press(KeyCode.Return);
		Steps(60);
		Assert.Equal("Then let us go and find out.", Line(window));
		Assert.Equal("Fox", Line(window, "Text/NamePlate/Name"));
		Assert.Equal(0.7f, PortraitMaterial(window, 0).color.r, 3);
		Assert.Equal(new[] { "intro-wake", "intro-answer" }, sent);
		Assert.True(door.activeSelf);

		Press(KeyCode.Return);
		// The == check uses the engine's own null test, which is true once the window is
		// destroyed.
		Assert.True(window == null);
		Assert.False(ObjectUpdater.Instance.IsPaused());
		Assert.False(door.activeSelf);
	}

	[Fact]
	public void InTheMainSceneThePlatePlaysTheIntroOnTheOverlayCameraAndTheGameStaysPausedUntilReturnEndsIt()
	{
		Entity player = MainScene();
		// Holding Up for 60 steps walks the player onto the plate that starts the intro.
		Press(KeyCode.UpArrow, 60);
		Assert.True(ObjectUpdater.Instance.IsPaused());
		DialogueObjects window = Object.FindObjectOfType<DialogueObjects>();
		Assert.Equal("OverlayCamera", window.transform.root.name);
		Steps(60);
		Assert.Equal(FirstLine, Line(window));
		Vector3 stopped = player.WorldPosition;
		Press(KeyCode.UpArrow, 30);
		// While the game is paused, holding Up does not move the player.
		Assert.Equal(stopped, player.WorldPosition);

		Press(KeyCode.Return);
		Press(KeyCode.Return);
		Assert.Equal("Then let us go and find out.", Line(window));
		Press(KeyCode.Return);
		Assert.True(window == null);
		Assert.False(ObjectUpdater.Instance.IsPaused());
		Press(KeyCode.UpArrow, 30);
		// Once the dialogue ends, the same input moves the player more than one unit forward.
		Assert.True(player.WorldPosition.z > stopped.z + 1f);
	}

	[Fact]
	public void WithCutscenesHiddenOnlyImportantEntriesSendTheirEventsAndNothingShows()
	{
		List<string> sent = Fresh();
		Resources.Load<SaverOwner>("Saves/Main").GetSaver("/local/settings").SaveBool("hideCutscenes", true);
		bool done = false;

		Resources.Load<DialogueController>("Dialogue/Controller").TriggerDialogue(Intro(), null, () => done = true);
		Engine.Step();
		// With cutscenes hidden, only intro-answer is sent. The completion callback runs, no
		// window is made and the game is not paused.
		Assert.Equal(new[] { "intro-answer" }, sent);
		Assert.True(done);
		Assert.Null(Object.FindObjectOfType<DialogueObjects>());
		Assert.False(ObjectUpdater.Instance.IsPaused());
	}

	[Fact]
	public void APressBeforeTheTextIsInIsIgnoredAndAFastFireSkipsTheDialogue()
	{
		List<string> sent = Fresh();
		GameObject door = new GameObject("Door");
		DummyTrigger trigger = TalkInRoom(door, out DialogueEventObserver talk);

		trigger.Fire();
		Press(KeyCode.Return);
		DialogueObjects window = Object.FindObjectOfType<DialogueObjects>();
		// The fade has not finished, so the press above did not advance the dialogue; the first
		// line still appears after the fade.
		Assert.False(window.FadeDone());
		Steps(60);
		Assert.Equal(FirstLine, Line(window));

		// A fast fire (a room coming back with its action already fired) plays nothing and hides the door at once.
		Press(KeyCode.Return);
		Press(KeyCode.Return);
		Press(KeyCode.Return);
		Assert.True(window == null);
		door.SetActive(true);
		sent.Clear();
		talk.FireOnFire(true);
		Engine.Step();
		Assert.Null(Object.FindObjectOfType<DialogueObjects>());
		Assert.Empty(sent);
		Assert.False(door.activeSelf);
	}

	[Fact]
	public void ReplacementsWhoseSavedValueMatchesChangeThePortraitsAndTextsFromTheFirstEntryOn()
	{
		Fresh();
		// The saved outfit is "raincoat", so only the second replacement matches; the first, for
		// "pajamas", does not.
		Resources.Load<SaverOwner>("Saves/Main").GetSaver("/local/player").SaveData("outfit", "raincoat");
		DialogueController controller = Resources.Load<DialogueController>("Dialogue/Controller");
		TestScene.Set(controller, "_replaceOverrides", new[] {
			Replacement("pajamas", "hero", "missing", "dialogue.intro.answer"),
			Replacement("raincoat", "hero", "guide_talk", "dialogue.name.guide"),
		});

		controller.TriggerDialogue(Intro());
		Steps(60);
		DialogueObjects window = Object.FindObjectOfType<DialogueObjects>();
		// The line shows "Fox", the text the replacement put in, while the name plate keeps "Nia"
		// and the portrait uses the guide's texture.
		Assert.Equal("Fox", Line(window));
		Assert.Equal("Nia", Line(window, "Text/NamePlate/Name"));
		Assert.Same(Resources.Load<Texture2D>("Dialogue/guide/guide_talk_color"), PortraitMaterial(window, 0).GetTexture("_MainTex"));

		// Entries whose speaker matches no replacement keep their text.
		Press(KeyCode.Return);
		Steps(60);
		Assert.Equal("Then let us go and find out.", Line(window));
		Assert.Equal("Fox", Line(window, "Text/NamePlate/Name"));
		Press(KeyCode.Return);
		Assert.False(ObjectUpdater.Instance.IsPaused());
	}

	/// <summary>
	/// Builds a replacement that applies when /local/player/outfit equals value. It swaps the
	/// picture for newPicture and the name.hero text for newText.
	/// </summary>
	static DialogueController.Replacement Replacement(string value, string picture, string newPicture, string newText)
	{
		return new DialogueController.Replacement
		{
			varPath = "/local/player/outfit", varValue = value,
			replacePics = new[] { new DialogueController.ReplaceData { source = picture, result = newPicture } },
			replaceTexts = new[] { new DialogueController.ReplaceText { sourceName = "name.hero", randResult = new[] { newText } } }
		};
	}
}
