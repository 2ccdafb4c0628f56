using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class MenuTests
{
	static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Engine.Step();
		Input.SetKey(key, false);
		Engine.Step();
	}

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
		Press(KeyCode.RightArrow);
		Press(KeyCode.RightArrow);
		Assert.Equal("Pic3", Picture(gallery)); // the last one: no secret pictures without the saved flag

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
		IDataSaver saver = Resources.Load<SaverOwner>("Saves/Main").GetSaverAndName("/global/extras/secretGallery", out name);
		saver.SaveBool(name, true);

		gallery.Show(null);
		Engine.Step();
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
		Press(KeyCode.Return);
		Assert.Equal("Field", SongTitle(menu));

		Press(KeyCode.LeftArrow);
		Press(KeyCode.LeftArrow); // play
		Press(KeyCode.Return);
		Assert.Equal("Field", MusicSelector.Instance.CurrentSong(layer).SongName);
		Assert.Same(MusicSelector.Instance.CurrentSong(layer), MusicPlayer.Instance.CurrentSong);
		Assert.True(playing.activeSelf);

		Press(KeyCode.RightArrow); // stop
		Press(KeyCode.Return);
		Assert.Null(MusicSelector.Instance.CurrentSong(layer));
		Assert.False(playing.activeSelf);

		Press(KeyCode.Escape);
		Assert.True(done);
		Assert.False(menu.transform.Find("Layout").gameObject.activeSelf);
	}
}
