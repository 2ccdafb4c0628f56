/*
 * Tests three overlay widgets built from JSON prefabs or a loaded resource, each driven by fixed
 * 0.1-second engine steps. A pooled title localizes its text, anchors to the overlay camera and
 * hides after its show time. A counter's visibility and scale follow its value. A screen fader
 * blends colours over time and calls back when done.
 */
using UnityEngine;
using Xunit;

[Collection("engine")]
public class OverlayTests
{
	static void Steps(int count)
	{
		// Fixed steps make elapsed time exact: n steps are n tenths of a second.
		for (int i = 0; i < count; i++) Engine.Step(0.1f);
	}

	[Fact]
	public void ATitleShowsItsLocalizedTextAnchoredOnTheOverlayCameraAndHidesItself()
	{
		TestScene.Fresh();
		GameObject cam = new GameObject("OverlayCamera");
		cam.AddComponent<Camera>().orthographicSize = 5f;
		TitleOverlay prefab = GuiWidgetTests.Spawn("""
		{"type": "GameObject", "name": "Title",
		 "components": [{"type": "TitleOverlay", "fields": {"_textLoader": {"asset": "Texts/Main"}, "_text": {"ref": "", "component": "TextInterface"},
		   "_showTime": 1, "_anchor": [0, 1]}},
		   {"type": "MeshRenderer"}, {"type": "TextMesh"}, {"type": "TextInterface", "fields": {"_text": {"ref": ""}, "_moreTexts": [null, {"ref": "shadow"}]}}],
		 "children": [{"name": "shadow", "components": [{"type": "MeshRenderer"}, {"type": "TextMesh"}]}]}
		""").GetComponent<TitleOverlay>();
		prefab.gameObject.SetActive(false);

		TitleOverlay title = OverlayWindow.GetPooledWindow(prefab);
		title.Show("title.village");
		Engine.Step(0.1f);
		Assert.Equal("Old Village", title.GetComponent<TextMesh>().text);
		Assert.Equal("Old Village", title.transform.Find("shadow").GetComponent<TextMesh>().text); // an empty extra slot is skipped
		Assert.Same(cam.transform, title.transform.parent.parent);
		// Anchor (0, 1) on a camera of orthographic size 5 puts the anchor parent at the top
		// centre, y = 5.
		Assert.Equal(new Vector3(0, 5, 0), title.transform.parent.localPosition);
		Steps(8);
		Assert.True(title.gameObject.activeSelf);
		// With a show time of 1, the title is still up after 0.9 seconds and gone after 1.2.
		Steps(3);
		Assert.False(title.gameObject.activeSelf);
		Assert.Same(title, OverlayWindow.GetPooledWindow(prefab)); // the hidden window is reused
	}

	[Fact]
	public void ACounterHidesAtZeroAndGrowsPerDigit()
	{
		TestScene.Fresh();
		CounterOverlay counter = GuiWidgetTests.Spawn("""
		{"type": "GameObject", "name": "Counter",
		 "components": [{"type": "CounterOverlay", "fields": {"_text": {"ref": "text"}, "_scaleRoot": {"ref": "text"}, "_scalePerTen": 1.5, "_doAnchor": false}}],
		 "children": [{"name": "text", "components": [{"type": "MeshFilter"}, {"type": "MeshRenderer"},
		   {"type": "BetterTextMesh", "fields": {"_font": {"asset": "Fonts/Main"}}}]}]}
		""").GetComponent<CounterOverlay>();
		Engine.Step();
		Transform text = counter.transform.Find("text");

		counter.SetValue(0);
		Assert.False(counter.gameObject.activeSelf);
		counter.SetValue(7);
		Assert.True(counter.gameObject.activeSelf);
		Assert.Equal("7", text.GetComponent<BetterTextMesh>().Text);
		Assert.Equal(Vector3.one, text.localScale);
		counter.SetValue(250);
		// The scale is _scalePerTen raised to the number of digits minus one. 250 has three
		// digits, and 1.5 squared is 2.25. 12 has two digits, giving 1.5.
		Assert.Equal(2.25f, text.localScale.x, 4);
		counter.SetValue(12);
		Assert.Equal(1.5f, text.localScale.x, 4);
	}

	[Fact]
	public void AFadeRunsToItsColourAndCallsBack()
	{
		TestScene.Fresh();
		GameObject fader = (GameObject)Object.Instantiate(Resources.Load<GameObject>("Overlays/ScreenFader"));
		fader.name = "ScreenFader";
		Engine.Step();
		FadeEffectData data = TestScene.Asset<FadeEffectData>("Fade", "_faderName", "ScreenFader",
			"_startColor", new Color(0, 0, 0, 0), "_targetColor", new Color(1, 0, 0, 1), "_fadeOutTime", 1f);
		Material screen = fader.transform.Find("screen").GetComponent<Renderer>().material;
		bool done = false;

		OverlayFader.StartFade(data, true, () => done = true, null);
		Steps(5);
		// Half of the one-second fade blends halfway from clear black to opaque red.
		Assert.Equal(0.5f, screen.color.r, 3);
		Assert.Equal(0.5f, screen.color.a, 3);
		Assert.False(done);
		Steps(5);
		Assert.Equal(new Color(1, 0, 0, 1), screen.color);
		Assert.True(done);
		Assert.True(fader.transform.Find("screen").gameObject.activeSelf); // faded in, it stays shown

		done = false;
		// Fading the other way runs from the target colour back to the start colour and hides the
		// screen at the end.
		OverlayFader.StartFade(data, false, () => done = true, null);
		Steps(10);
		Assert.Equal(new Color(0, 0, 0, 0), screen.color);
		Assert.True(done);
		Assert.False(fader.transform.Find("screen").gameObject.activeSelf);
	}
}
