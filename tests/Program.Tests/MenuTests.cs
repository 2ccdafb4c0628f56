/*
 * Runs the game's menu prefabs loaded from Resources: the gallery, the sound test, the key
 * configuration menu, the key test screen and the pause menu. Place instantiates a prefab and
 * steps once so its Start has run. The menus are then opened with Show and driven by Press with
 * the arrow, Return and Escape keys. Results are read back through child objects found by path.
 * Key configuration results are checked both on the InputButton assets and in the global save
 * storage under buttonMap. The pause tests replace Engine.SceneLoader with a callback so that
 * scene loads can be seen.
 */
using static TestScene;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class MenuTests
{
	/// <summary>A menu prefab placed in the scene, its Start run.</summary>
	static T Place<T>(string prefab) where T : Component
	{
		GameObject go = (GameObject)Object.Instantiate(Resources.Load<GameObject>(prefab));
		Engine.Step();
		return go.GetComponent<T>();
	}

	static string Picture(GalleryMenu gallery)
	{
		Texture tex = gallery.transform.Find("Layout/picture").GetComponent<Renderer>().material.mainTexture;
		// A picture with no texture reads as null.
		return tex == null ? null : tex.name;
	}

	[Fact]
	public void GalleryShowsThePictureTheSliderPointsAtAndBackHidesIt()
	{
		TestScene.Fresh();
		GalleryMenu gallery = Place<GalleryMenu>("Menus/Gallery");
		GameObject window = gallery.transform.Find("Layout").gameObject;
		Assert.False(window.activeSelf);
		bool done = false;

		gallery.Show(() => done = true);
		Engine.Step();
		Assert.True(window.activeSelf);
		Assert.Equal("Pic1", Picture(gallery));

		Press(KeyCode.RightArrow);
		Assert.Equal("Pic2", Picture(gallery));
		// Pressing right at the last picture stays on it instead of wrapping to Pic1.
		Press(KeyCode.RightArrow);
		Press(KeyCode.RightArrow);
		Assert.Equal("Pic3", Picture(gallery)); // the last one: no secret pictures without the saved flag
		Press(KeyCode.LeftArrow);
		Assert.Equal("Pic2", Picture(gallery));

		// Escape runs the callback given to Show and hides the window.
		Press(KeyCode.Escape);
		Assert.True(done);
		Assert.False(window.activeSelf);
	}

	[Fact]
	public void SecretPicturesJoinTheGalleryOnlyWhenTheirFlagIsSaved()
	{
		TestScene.Fresh();
		GalleryMenu gallery = Place<GalleryMenu>("Menus/Gallery");
		string name;
		// GetSaverAndName splits the path into a saver and the flag's name, which is then saved as
		// true.
		IDataSaver saver = Resources.Load<SaverOwner>("Saves/Main").GetSaverAndName("/global/extras/secretGallery", out name);
		saver.SaveBool(name, true);

		gallery.Show(null);
		Engine.Step();
		// Three steps right from Pic1 pass Pic2 and Pic3 and land on the first secret picture.
		for (int i = 0; i < 3; i++) Press(KeyCode.RightArrow);
		Assert.Equal("Secret1", Picture(gallery));
	}

	static string SongTitle(SoundTestMenu menu)
	{
		return menu.transform.Find("Layout/title").GetComponent<TextMesh>().text;
	}

	[Fact]
	public void SoundTestBrowsesSongsAndPlaysAndStopsTheChosenOneOnItsLayer()
	{
		TestScene.Fresh();
		SoundTestMenu menu = Place<SoundTestMenu>("Menus/SoundTest");
		MusicLayer layer = Resources.Load<MusicLayer>("Music/MenuLayer");
		GameObject playing = menu.transform.Find("Layout/playing/icon").gameObject;
		bool done = false;

		menu.Show(() => done = true);
		Engine.Step();
		Assert.Equal("Title Theme", SongTitle(menu));
		Press(KeyCode.LeftArrow); // from play to prev
		Press(KeyCode.Return);
		Assert.Equal("Cave", SongTitle(menu)); // wraps to the last, the song loaded from Resources
		Press(KeyCode.RightArrow);
		Press(KeyCode.RightArrow);
		Press(KeyCode.RightArrow); // next
		Press(KeyCode.Return);
		// Two nexts from Cave, the last song, wrap to Title Theme and then reach Field.
		Press(KeyCode.Return);
		Assert.Equal("Field", SongTitle(menu));

		Press(KeyCode.LeftArrow);
		Press(KeyCode.LeftArrow); // play
		Press(KeyCode.Return);
		// Play sets the song on the menu's music layer, and the player holds that same song
		// object.
		Assert.Equal("Field", MusicSelector.Instance.CurrentSong(layer).SongName);
		Assert.Same(MusicSelector.Instance.CurrentSong(layer), MusicPlayer.Instance.CurrentSong);
		Assert.True(playing.activeSelf);

		Press(KeyCode.RightArrow); // stop
		Press(KeyCode.Return);
		// Stop clears the layer's song and hides the playing icon.
		Assert.Null(MusicSelector.Instance.CurrentSong(layer));
		Assert.False(playing.activeSelf);

		Press(KeyCode.Escape);
		Assert.True(done);
		Assert.False(menu.transform.Find("Layout").gameObject.activeSelf);
	}

	/// <summary>The keys a key configuration row shows, in order.</summary>
	static string RowKeys(Component menu, int row)
	{
		Transform list = menu.GetComponentInChildren<GuiListApplier>().transform; // the button list
		List<string> keys = new List<string>();
		// Only active key slots count, so a row waiting for a key reads as an empty string.
		foreach (Transform key in list.GetChild(row).Find("keys"))
			if (key.gameObject.activeSelf) keys.Add(key.Find("text").GetComponent<TextMesh>().text);
		return string.Join(",", keys);
	}

	static void Times(int count, KeyCode key)
	{
		for (int i = 0; i < count; i++) Press(key);
	}

	[Fact]
	public void KeyConfigSetsTheCapturedKeyOnConfirmSavesItAndDefaultRestores()
	{
		TestScene.Fresh();
		KeyConfigMenu menu = Place<KeyConfigMenu>("Menus/KeyConfig");
		InputButton up = Resources.Load<InputButton>("Input/Up");
		SaverOwner saver = Resources.Load<SaverOwner>("Saves/Main");
		bool done = false;

		menu.Show(null, ctx => done = true);
		Engine.Step();
		// Row 0 is Up, showing its two default keys in order.
		Assert.Equal("UpArrow,W", RowKeys(menu, 0));
		Press(KeyCode.Return); // the first row, Up: waits for a key
		Assert.Equal("", RowKeys(menu, 0));
		Press(KeyCode.I);
		Assert.Equal("I", RowKeys(menu, 0));
		Assert.Equal(new[] { KeyCode.UpArrow, KeyCode.W }, up.Data.buttons); // nothing set before confirm

		Times(6, KeyCode.DownArrow); // below the rows: default
		Press(KeyCode.LeftArrow); // confirm
		Press(KeyCode.Return);
		// Confirm applies the captured key, runs the Show callback and saves "I" under
		// buttonMap/Up.
		Assert.Equal(new[] { KeyCode.I }, up.Data.buttons);
		Assert.True(done);
		Assert.Equal("I", saver.GlobalStorage.GetLocalSaver("buttonMap").GetLocalSaver("Up").LoadData("keys"));

		menu.Show(null, null);
		Engine.Step();
		Press(KeyCode.RightArrow); // default
		Press(KeyCode.Return);
		// Default redraws the original keys, and a later confirm puts them back on the button.
		Assert.Equal("UpArrow,W", RowKeys(menu, 0));
		Press(KeyCode.LeftArrow);
		Press(KeyCode.Return);
		Assert.Equal(new[] { KeyCode.UpArrow, KeyCode.W }, up.Data.buttons);
	}

	[Fact]
	public void AKeyUsedByTwoButtonsBlocksConfirmAndShowsTheInvalidSetup()
	{
		TestScene.Fresh();
		KeyConfigMenu menu = Place<KeyConfigMenu>("Menus/KeyConfig");
		InputButton down = Resources.Load<InputButton>("Input/Down");
		GameObject invalid = menu.transform.Find("Layout/invalid/label").gameObject;
		menu.Show(null, null);
		Engine.Step();

		Press(KeyCode.DownArrow); // the Down row
		Press(KeyCode.Return);
		Press(KeyCode.Return); // Confirm's key: captured, and its release does not restart the capture
		Assert.Equal("Return", RowKeys(menu, 1));
		// Return is also Confirm's key, so the label reports the clash.
		Assert.True(invalid.activeSelf);
		Assert.Equal("A key is used twice", invalid.GetComponent<TextMesh>().text);

		Times(5, KeyCode.DownArrow);
		Press(KeyCode.LeftArrow); // confirm
		Press(KeyCode.Return);
		// Confirm is refused while the clash stands: the menu stays open and Down keeps its keys.
		Assert.True(menu.transform.Find("Layout").gameObject.activeSelf);
		Assert.Equal(new[] { KeyCode.DownArrow, KeyCode.S }, down.Data.buttons);

		Press(KeyCode.RightArrow); // default
		Press(KeyCode.Return);
		// Default clears both the clash and the captured key.
		Assert.False(invalid.activeSelf);
		Assert.Equal("DownArrow,S", RowKeys(menu, 1));
	}

	[Fact]
	public void TheKeyTestScreenCapturesAKeyPerRowClickConfirmSavesAndCancelRedraws()
	{
		TestScene.Fresh();
		Scenes.BuildKeyTest();
		Engine.Step();
		GuiWindow layout = Object.FindObjectOfType<GuiWindow>();
		InputButton up = Resources.Load<InputButton>("Input/Up");

		Press(KeyCode.Return); // the first row, Up: waits for a key
		Press(KeyCode.I);
		Assert.Equal("I", RowKeys(layout, 0));
		Times(8, KeyCode.DownArrow); // below the rows: confirm
		Press(KeyCode.Return);
		Assert.Equal(new[] { KeyCode.I }, up.Data.buttons);
		Assert.Equal("I", Resources.Load<SaverOwner>("Saves/Main").GlobalStorage.GetLocalSaver("buttonMap").GetLocalSaver("Up").LoadData("keys"));

		Press(KeyCode.I); // up, now on I: the last row, the HUD's lamp
		Press(KeyCode.Return);
		Press(KeyCode.J);
		Assert.Equal("J", RowKeys(layout, 7));
		Press(KeyCode.Escape); // cancel
		// Cancel redraws the lamp row with its stored L and leaves the Lamp button unchanged.
		Assert.Equal("L", RowKeys(layout, 7));
		Assert.Equal(new[] { KeyCode.L }, Resources.Load<InputButton>("Input/Lamp").Data.buttons);
	}

	static SuperPauseMenu OpenPause()
	{
		// Opens the pause menu as an overlay by its Resources path and returns the instance after
		// one step.
		PopupOverlay.ShowOverlay("Menus/SuperPause");
		Engine.Step();
		return Object.FindObjectOfType<SuperPauseMenu>();
	}

	[Fact]
	public void ThePauseMenuPausesTheGameUntilBackAndQuitFadesToTheQuitScene()
	{
		TestScene.Fresh();
		var loaded = new List<string>();
		Engine.SceneLoader = name => loaded.Add(name);
		// Renamed to drop the "(Clone)" suffix that Instantiate adds, so the object is named
		// exactly ScreenFader.
		Object.Instantiate(Resources.Load<GameObject>("Overlays/ScreenFader")).name = "ScreenFader";

		SuperPauseMenu pause = OpenPause();
		Assert.True(ObjectUpdater.Instance.IsPaused());
		Assert.Equal("Back to the game", pause.transform.Find("Layout/back").GetComponent<TextMesh>().text);
		Press(KeyCode.Return); // back
		Assert.False(pause.gameObject.activeSelf);
		// Back closes the window and unpauses the game.
		Assert.False(ObjectUpdater.Instance.IsPaused());

		Assert.Same(pause, OpenPause()); // the pooled window opens again
		Assert.True(ObjectUpdater.Instance.IsPaused());
		Press(KeyCode.DownArrow);
		Press(KeyCode.Return); // quit: the screen fades first
		Assert.False(pause.transform.Find("Layout").gameObject.activeSelf);
		Assert.Empty(loaded);
		Engine.Run(0.6f);
		// After 0.6 the fade is done, the Title scene is loaded and the pause is lifted.
		Assert.Equal(new[] { "Title" }, loaded);
		Assert.False(ObjectUpdater.Instance.IsPaused());
	}

	[Fact]
	public void APauseMenuDestroyedWhileOpenReopensOnceAPlayerSpawnsInTheNextLevel()
	{
		TestScene.Fresh();
		GameObject playerPrefab = GuiWidgetTests.Prefab("""{"type": "GameObject", "name": "Player", "components": [{"type": "Entity"}]}""");
		PlayerSpawner spawner = null;
		// Each scene load builds a new PlayerSpawner for the player prefab.
		Engine.SceneLoader = name =>
		{
			GameObject go = new GameObject("Spawner");
			go.SetActive(false);
			spawner = go.AddComponent<PlayerSpawner>();
			TestScene.Set(spawner, "_playerPrefab", playerPrefab.GetComponent<Entity>());
			go.SetActive(true);
		};
		OpenPause();

		Application.LoadLevel("Main");
		Engine.Step(); // the level loads: the open menu goes with the old scene
		Assert.Null(Object.FindObjectOfType<SuperPauseMenu>());
		Engine.Step(); // the player spawns
		Assert.NotNull(spawner.Player);
		SuperPauseMenu reopened = Object.FindObjectOfType<SuperPauseMenu>();
		Assert.NotNull(reopened);
		Assert.True(reopened.transform.Find("Layout").gameObject.activeSelf);
		// The reopened menu shows its layout and pauses the game again.
		Assert.True(ObjectUpdater.Instance.IsPaused());

		reopened.Hide();
		Application.LoadLevel("Main"); // closed cleanly: it stays closed
		Engine.Step();
		Engine.Step();
		Assert.Null(Object.FindObjectOfType<SuperPauseMenu>());
	}
}
