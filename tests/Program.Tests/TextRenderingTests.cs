/*
 * Checks GUI widgets spawned from JSON object descriptions. BetterTextMesh lays text into a mesh
 * with wrapping, alignment and anchor, ButtonTextConnector shows a button's first key, and
 * NineSlice builds a bordered mesh. It also checks that a TextInput request is answered through
 * the platform's text getter.
 */
using UnityEngine;
using Xunit;

[Collection("engine")]
public class TextRenderingTests
{
	[Fact]
	public void TextIsLaidOutIntoAMeshWithWrappingAlignmentAndAnchor()
	{
		TestScene.Fresh();
		// Fonts/Main: size 10 gives glyphs 6 wide, from 2 below to 8 above the line, line height 12.
		GameObject go = GuiWidgetTests.Spawn("""
		{"type": "GameObject", "name": "Text",
		 "components": [{"type": "MeshFilter"}, {"type": "MeshRenderer"},
		   {"type": "BetterTextMesh", "fields": {"_font": {"asset": "Fonts/Main"}, "_lineSize": 12, "_wrapSize": 15,
		     "_alignment": 0.5, "_anchor": [1, 0]}}]}
		""");
		BetterTextMesh text = go.GetComponent<BetterTextMesh>();
		Engine.Step();

		text.Text = "ab cd";
		Vector3[] verts = go.GetComponent<MeshFilter>().mesh.vertices;
		// Four glyphs at 4 vertices each give 16.
		Assert.Equal(16, verts.Length); // four glyphs; the space at the wrap takes none
		// The size is the 15 wrap width by two lines of 12 each.
		Assert.Equal(new Vector2(15, 24), text.TextSize);
		// Right-anchored: the box spans x -15..0; each 12-wide line is centred in it.
		Assert.Equal(new Vector3(-13.5f, -1, 0), verts[0]); // a, top left
		// b is the second glyph, so its right edge is -13.5 + 6 + 6 = -1.5. A glyph spans 10 down
		// from its top (8 above the line, 2 below), so -1 - 10 = -11.
		Assert.Equal(new Vector3(-1.5f, -11, 0), verts[7]); // b, bottom right
		// c starts the second line at the same centred x, one line height lower: -1 - 12 = -13.
		Assert.Equal(new Vector3(-13.5f, -13, 0), verts[8]); // c, on the second line
	}

	[Fact]
	public void AButtonsFirstKeyShowsAsItsLabel()
	{
		TestScene.Fresh();
		GameObject go = GuiWidgetTests.Spawn("""
		{"type": "GameObject", "name": "Label",
		 "components": [{"type": "MeshFilter"}, {"type": "MeshRenderer"},
		   {"type": "BetterTextMesh", "fields": {"_font": {"asset": "Fonts/Main"}}},
		   {"type": "ButtonTextConnector", "fields": {"_button": {"asset": "Input/Confirm"}, "_text": {"ref": ""}}}]}
		""");
		Engine.Step();
		// The Input/Confirm button's first key is Return, and the label shows its name.
		Assert.Equal("Return", go.GetComponent<BetterTextMesh>().Text);
	}

	[Fact]
	public void ANineSliceKeepsItsBorderAtTheEdges()
	{
		TestScene.Fresh();
		GameObject go = GuiWidgetTests.Spawn("""
		{"type": "GameObject", "name": "Panel",
		 "components": [{"type": "NineSlice", "fields": {"_size": [4, 2], "_border": [1, 1], "_uvBorder": [0.25, 0.25]}}]}
		""");
		Engine.Step();
		Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
		// The vertices run row by row, four to a row. The inner columns sit 0.5 in from the ±2
		// edges of the 4-wide panel.
		Assert.Equal(new[] { -2f, -1.5f, 1.5f, 2f }, new[] { mesh.vertices[0].x, mesh.vertices[1].x, mesh.vertices[2].x, mesh.vertices[3].x });
		Assert.Equal(new[] { -1f, -0.5f, 0.5f, 1f }, new[] { mesh.vertices[0].y, mesh.vertices[4].y, mesh.vertices[8].y, mesh.vertices[12].y });
		// Vertex 6 is row 1, column 2; its uv takes 1 - 0.25 across and 0.25 up from the uv
		// border.
		Assert.Equal(new Vector2(0.75f, 0.25f), mesh.uv[6]);
		// Nine quads at two triangles of three indices each give 54.
		Assert.Equal(54, mesh.triangles.Length);
	}

	[Fact]
	public void TextInputAnswersThroughThePlatformsTextGetter()
	{
		TestScene.Fresh();
		string got = null;
		TextInput.Listener listener = TextInput.Instance.GetText("name", "Hero", (ok, value) => got = ok ? value : "failed");
		Assert.True(listener.IsActive);
		Engine.Run(4.5f);
		// At 4.5 seconds the answer has not come yet.
		Assert.Null(got);
		Engine.Run(1f);
		// By 5.5 seconds the callback has run with ok true and the default text "Hero", and the
		// listener is no longer active.
		Assert.Equal("Hero", got);
		Assert.False(listener.IsActive);
	}
}
