/*
 * Checks speech bubbles built from a prefab that is written as JSON text, with its positioner
 * component swapped in by string replacement. A pooled bubble is shown with text, and the tests
 * check its background size, its placement by the overlay or face-camera positioner, the tail's
 * position and direction, and that the pool hands back the same bubble after it hides.
 */
using UnityEngine;
using Xunit;

[Collection("engine")]
public class SpeechBubbleTests
{
	/// <summary>A bubble prefab: its text, a nine-slice background 0.4 wider and taller than the text, a tail
	/// with its tip 0.05 out from the edge, a scale tween and the given positioner.</summary>
	static SpeechBubble Bubble(string positioner, string fields = "{}")
	{
		// Both occurrences of POSITIONER are replaced, the component type and the bubble's
		// reference to it, so the two always name the same component.
		return GuiWidgetTests.Prefab("""
		{"type": "GameObject", "name": "Bubble",
		 "components": [
		   {"type": "SpeechBubble", "fields": {"_mesh": {"ref": "Text"}, "_background": {"ref": "Back"}, "_tail": {"ref": "Tail"},
		     "_textBorder": [0.4, 0.4], "_tailRadius": 0.1, "_tailOffset": [0.05, 0, 0], "_doAnchor": false,
		     "_tweener": {"ref": "", "component": "ScaleTweener"}, "_positioner": {"ref": "", "component": "POSITIONER"}}},
		   {"type": "ScaleTweener", "fields": {"_inTime": 0.25, "_outTime": 0.25, "_deactivateWhenDone": true}},
		   {"type": "POSITIONER", "fields": FIELDS}],
		 "children": [
		   {"name": "Back", "components": [{"type": "MeshRenderer"}, {"type": "NineSlice", "fields": {"_border": [0.2, 0.2]}}]},
		   {"name": "Text", "position": [-0.3, 0.06, -0.1], "components": [{"type": "MeshRenderer"},
		     {"type": "TextMesh", "fields": {"font": {"asset": "Fonts/Main"}, "characterSize": 0.1}}]},
		   {"name": "Tail", "components": [{"type": "MeshRenderer"}]}]}
		""".Replace("POSITIONER", positioner).Replace("FIELDS", fields)).GetComponent<SpeechBubble>();
	}

	static Camera MainCamera()
	{
		GameObject cam = new GameObject("Main Camera");
		cam.transform.position = new Vector3(0, 1, -10);
		return cam.AddComponent<Camera>();
	}

	[Fact]
	public void ABubbleShowsItsTextOverItsSpeakerSizedToItWithItsTailTowardTheSpeaker()
	{
		TestScene.Fresh();
		Camera main = MainCamera();
		GameObject overlay = new GameObject("OverlayCamera");
		// The orthographic overlay camera stands far from the scene, so the bubble's placement is
		// compared through viewport coordinates.
		overlay.transform.position = new Vector3(100, 0, 0);
		Camera ortho = overlay.AddComponent<Camera>();
		ortho.orthographic = true;
		Transform speaker = new GameObject("Speaker").transform;
		SpeechBubble prefab = Bubble("OverlayPositioner", "{\"_useSize\": true}");
		SpeechBubble bubble = OverlayWindow.GetPooledWindow(prefab);
		Engine.Step();

		StringHolder.OutString text = Resources.Load<TextLoader>("Texts/Main").GetStrings().GetFullString("dialogue.intro.answer");
		bubble.Show(speaker.position, 1, text, Vector3.zero, speaker, true);
		Engine.Run(0.5f);
		Assert.Equal("Then let us go and find out.", bubble.Text);
		// The text measures 1.68 by 0.12, and the background adds the 0.4 border to each.
		Fx.Near(new Vector3(1.68f + 0.4f, 0.12f + 0.4f, 0), bubble.transform.Find("Back").GetComponent<NineSlice>().ScaledSize);
		Vector3 spoke = main.WorldToViewportPoint(speaker.position), shown = ortho.WorldToViewportPoint(bubble.transform.position);
		Assert.Equal(spoke.x, shown.x, 3);
		Assert.True(shown.y > spoke.y);
		// Half the background height, (0.12 + 0.4) / 2 = 0.26, plus the tail's 0.05 offset puts
		// the tip at -0.31.
		Fx.Near(new Vector3(0, -0.31f, 0), bubble.transform.InverseTransformPoint(bubble.transform.Find("Tail").position));
		Fx.Near(Vector3.up, bubble.transform.Find("Tail").up);

		// The bubble follows its speaker, and stays on screen as the speaker walks off it.
		speaker.position = new Vector3(2, 0, 0);
		Engine.Step();
		Assert.Equal(main.WorldToViewportPoint(speaker.position).x, ortho.WorldToViewportPoint(bubble.transform.position).x, 3);
		speaker.position = new Vector3(30, 0, 0);
		Engine.Step();
		// With the speaker far off to the right, the bubble is expected to stay in the right half
		// of the screen.
		Assert.InRange(ortho.WorldToViewportPoint(bubble.transform.position).x, 0.5f, 1f);

		bubble.Hide();
		Engine.Run(0.5f);
		Assert.False(bubble.gameObject.activeSelf);
		// A hidden bubble returns to the pool, and the next request gives back that same instance.
		Assert.Same(bubble, OverlayWindow.GetPooledWindow(prefab));
	}

	[Fact]
	public void TheTailGoesToTheEdgeFacingTheSpeakerOrRoundTheCornerBetween()
	{
		TestScene.Fresh();
		MainCamera();
		Transform speaker = new GameObject("Speaker").transform;
		SpeechBubble bubble = OverlayWindow.GetPooledWindow(Bubble("FaceCamPositioner"));
		Engine.Step();
		bubble.Show(speaker.position, 1, new StringHolder.OutString("Hello there"), Vector3.zero, speaker);
		Engine.Run(0.5f);
		// Without an overlay camera the bubble stands over the spot, 10 in front of the camera, facing it.
		Fx.Near(new Vector3(0, 1.52f, 0), bubble.transform.position);
		// A zero cross product means the bubble's forward axis lies along the line from the camera
		// at (0,1,-10).
		Assert.Equal(0f, Vector3.Cross(bubble.transform.forward, bubble.transform.position - new Vector3(0, 1, -10)).magnitude, 3);
		Transform tail = bubble.transform.Find("Tail");

		speaker.position = new Vector3(3, 1.52f, 0);
		Engine.Step();
		// With the speaker level and to the right, the tail sits on the right edge: half width
		// 0.53 plus the 0.05 offset, pointing back toward the bubble.
		Fx.Near(new Vector3(0.53f + 0.05f, 0, 0), bubble.transform.InverseTransformPoint(tail.position));
		Fx.Near(Vector3.left, tail.up);

		// Below and to the side, the tail goes round the corner arc, centred 0.1 in from the corner.
		speaker.position = new Vector3(3, -2, 0);
		Engine.Step();
		// The corner at (0.53, -0.26) moves 0.1, the tail radius, inward on both axes to give the
		// arc's centre.
		Vector2 corner = new Vector2(0.53f - 0.1f, -0.26f + 0.1f);
		Vector2 toward = (bubble.GetComponent<Positioner>().RelativeScreenPos(bubble.transform, speaker.position) - corner).normalized;
		// The tip lies 0.15 from the arc centre, the 0.1 radius plus the 0.05 offset, along the
		// direction to the speaker.
		Fx.Near(corner + toward * 0.15f, bubble.transform.InverseTransformPoint(tail.position));
	}
}
