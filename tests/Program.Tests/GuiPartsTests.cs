/*
 * Tests GUI parts: select effects on a menu item, the text helper's reload key, screenshots
 * written to disk and texture scaling. Playing lists the clips now playing under the sound player,
 * sorted by name so the order in which sounds start does not matter.
 */
using static TestScene;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class GuiPartsTests
{
	static string[] Playing()
	{
		var names = new System.Collections.Generic.List<string>();
		foreach (AudioSource src in SoundPlayer.Instance.GetComponentsInChildren<AudioSource>())
			if (src.isPlaying) names.Add(src.clip.name);
		names.Sort();
		return names.ToArray();
	}

	[Fact]
	public void SelectingPlaysEachSelectEffectAndDeselectingUndoesIt()
	{
		TestScene.Fresh();
		GameObject menu = GuiWidgetTests.Spawn("""
		{"type": "GameObject", "name": "Menu",
		 "components": [{"type": "GuiSelectionHandler", "fields": {"_data": {"asset": "Menus/SelectionData"}}}],
		 "children": [
		  {"name": "a", "components": [{"type": "GuiSelectionObject", "fields": {"_startSelected": true}}]},
		  {"name": "b", "position": [2, 0, 0], "components": [{"type": "GuiSelectionObject"}, {"type": "GuiClickable"},
		    {"type": "MeshRenderer", "fields": {"_sharedMaterials": [{"type": "Material", "name": "plain"}]}},
		    {"type": "SE_Material", "fields": {"_target": {"ref": "b"}, "_mat": {"type": "Material", "name": "lit"}}},
		    {"type": "SE_Show", "fields": {"_showObj": {"ref": "b/arrow"}}},
		    {"type": "SE_SendClick"},
		    {"type": "GuiAnimator", "fields": {"_time": 1, "_loopMode": "Loop", "_nodes": [{"ref": "b", "component": "GuiAnimScale"}]}},
		    {"type": "GuiAnimScale", "fields": {"_startScale": [1, 1, 1], "_endScale": [2, 2, 2]}},
		    {"type": "SE_Animate"},
		    {"type": "SE_Sound", "fields": {"_onSound": {"type": "SoundClip", "fields": {"_clips": [{"type": "AudioClip", "name": "select"}]}}}},
		    {"type": "GuiChangeEffect_ClickSound", "fields": {"_value": {"ref": "b"},
		      "_sound": {"type": "SoundClip", "fields": {"_clips": [{"type": "AudioClip", "name": "click"}]}}}}],
		   "children": [{"name": "arrow"}]}
		 ]}
		""");
		Transform b = menu.transform.Find("b");
		int clicks = 0;
		b.GetComponent<GuiClickable>().onclick = ctx => clicks++;
		// After one step a, which starts selected, is current, so b shows its unselected state.
		Engine.Step();
		Assert.False(b.Find("arrow").gameObject.activeSelf);
		Assert.Equal("plain", b.GetComponent<Renderer>().sharedMaterial.name);

		// Right moves the selection to b, which runs each select effect: the material swap, the
		// shown arrow, a click sent to its clickable, the scale animation and the select sound;
		// the click plays its own click sound.
		Press(KeyCode.RightArrow);
		Assert.True(b.Find("arrow").gameObject.activeSelf);
		Assert.Equal("lit", b.GetComponent<Renderer>().sharedMaterial.name);
		Assert.Equal(1, clicks);
		Assert.True(b.GetComponent<GuiAnimator>().IsPlaying);
		Assert.Equal(new[] { "click", "select" }, Playing());

		// Left selects a again and every effect on b is undone; sounds already started are not
		// checked.
		Press(KeyCode.LeftArrow);
		Assert.False(b.Find("arrow").gameObject.activeSelf);
		Assert.Equal("plain", b.GetComponent<Renderer>().sharedMaterial.name);
		Assert.False(b.GetComponent<GuiAnimator>().IsPlaying);
	}

	[Fact]
	public void TheTextHelpersKeyReloadsTheLanguage()
	{
		TestScene.Fresh();
		// The helper is given the main text loader; a step with no key press keeps the same string
		// holder.
		TextLoader texts = Resources.Load<TextLoader>("Texts/Main");
		GameObject go = new GameObject("TextHelper");
		TestScene.Set(go.AddComponent<TextUpdating.TextHelper>(), "_texts", texts);
		StringHolder before = texts.GetStrings();
		Engine.Step();
		Assert.Same(before, texts.GetStrings());

		// F5 loads the strings again into a new holder, which still holds the title text.
		Press(KeyCode.F5);
		Assert.NotSame(before, texts.GetStrings());
		Assert.Equal("Press Start", texts.GetStrings().GetString("start.title"));
	}

	[Fact]
	public void AScreenshotOfTheGivenSizeIsWrittenAsAPng()
	{
		string dir = TestScene.Fresh();
		GameObject cam = new GameObject("Camera");
		cam.AddComponent<Camera>();
		GameObject hud = new GameObject("Hud");
		GameObject go = new GameObject("Screenshots");
		ScreenshotTaker taker = go.AddComponent<ScreenshotTaker>();
		TestScene.Set(taker, "_screenCam", cam.GetComponent<Camera>());
		// The hud is hidden for the shot and must be active again afterwards.
		TestScene.Set(taker, "_objectsToHide", new[] { hud });
		TestScene.Set(taker, "_namedHide", new string[0]);
		string file = Path.Combine(dir, "shot.png");

		Texture2D tex = ScreenshotTaker.Instance.TakeScreenshot(64, 48, file);
		byte[] png = File.ReadAllBytes(file);
		// A PNG starts with its signature, and its first chunk, IHDR, stores width and height as
		// big-endian 32-bit values at bytes 16 and 20.
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[0..4]);
		Assert.Equal(64, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
		Assert.Equal(48, (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
		Assert.Equal(64, tex.width);
		Assert.True(hud.activeSelf);
	}

	[Fact]
	public void ScalingATextureBlendsNeighbouringPixels()
	{
		TestScene.Fresh();
		Texture2D tex = new Texture2D(4, 4);
		Color[] pixels = new Color[16];
		// Red rises with x and green with y in thirds: pixel i has x = i % 4 and y = i / 4.
		for (int i = 0; i < 16; i++) pixels[i] = new Color((i % 4) / 3f, (i / 4) / 3f, 0f, 1f);
		tex.SetPixels(pixels);
		tex.Apply();

		ImageUtility.ScaleTexture(tex, 2, 2);
		Assert.Equal(2, tex.width);
		Color c = tex.GetPixels()[3]; // x 1, y 1: halfway between source pixels 1 and 2 on both axes
		// Source pixels 1 and 2 hold 1/3 and 2/3 on each axis, so the blend is 0.5.
		Assert.Equal(0.5f, c.r, 4);
		Assert.Equal(0.5f, c.g, 4);
	}
}
