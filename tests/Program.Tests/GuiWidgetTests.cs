/*
 * Builds GUI prefabs from JSON and checks selection, content binding and scrolling lists. Prefab
 * turns a JSON tree into a GameObject through Resources.Build, and Spawn places a copy in the
 * scene; the other GUI test classes use Spawn as well. Content and Rows build the named values
 * that appliers read, and Text reads the TextMesh under a path. Tests step the engine after
 * spawning their main layout, before driving it with key presses or bound data.
 */
using static TestScene;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class GuiWidgetTests
{
	/// <summary>A prefab as its file holds it.</summary>
	public static GameObject Prefab(string json)
	{
		// The document is disposed once Build returns, so Build reads the root element while it is
		// still valid.
		using (JsonDocument doc = JsonDocument.Parse(json))
			return (GameObject)Resources.Build(doc.RootElement, "Layout");
	}

	/// <summary>A layout as a prefab file holds it, placed in the scene.</summary>
	public static GameObject Spawn(string json)
	{
		return (GameObject)Object.Instantiate(Prefab(json));
	}

	/// <summary>
	/// Positions form the navigation map: a at the origin, b to its right, c below a, d below b,
	/// and e left of a inside side, whose interaction layer starts inactive. a scales to (2, 2, 1)
	/// while selected, b's click needs a character key, and c is a 0..10 slider with step 1.
	/// </summary>
	const string Menu = """
	{"type": "GameObject", "name": "Menu",
	 "components": [{"type": "GuiSelectionHandler", "fields": {"_data": {"asset": "Menus/SelectionData"}}}],
	 "children": [
	  {"name": "a", "components": [{"type": "GuiSelectionObject", "fields": {"_startSelected": true}}, {"type": "GuiClickable"},
	    {"type": "SE_Scale", "fields": {"_scale": [2, 2, 1]}}]},
	  {"name": "b", "position": [2, 0, 0], "components": [{"type": "GuiSelectionObject"}, {"type": "GuiClickCondIsChar"},
	    {"type": "GuiClickable", "fields": {"_conditions": [{"ref": "b"}]}}]},
	  {"name": "c", "position": [0, -2, 0], "components": [{"type": "GuiSelectionObject"},
	    {"type": "GuiSlidable", "fields": {"_range": {"_min": 0, "_max": 10}, "_step": 1}}]},
	  {"name": "d", "position": [2, -2, 0], "components": [{"type": "GuiSelectionObject"}]},
	  {"name": "side", "components": [{"type": "GuiInteractionLayer", "fields": {"_isActive": false}}], "children": [
	    {"name": "e", "position": [-2, 0, 0], "components": [{"type": "GuiSelectionObject"}, {"type": "GuiClickable"}]}]}
	 ]}
	""";

	[Fact]
	public void DirectionsMoveTheSelectionConfirmClicksASliderStepsAndAConditionVetoes()
	{
		TestScene.Fresh();
		GameObject menu = Spawn(Menu);
		GuiSelectionHandler handler = menu.GetComponent<GuiSelectionHandler>();
		Transform a = menu.transform.Find("a");
		int clicksA = 0, clicksB = 0;
		a.GetComponent<GuiClickable>().onclick = ctx => clicksA++;
		menu.transform.Find("b").GetComponent<GuiClickable>().onclick = ctx => clicksB++;
		Engine.Step();
		Assert.Same(a.GetComponent<GuiSelectionObject>(), handler.Current);
		Assert.Equal(new Vector3(2, 2, 1), a.localScale); // its select effect

		// Return clicks the current item, a.
		Press(KeyCode.Return);
		Assert.Equal(1, clicksA);
		Press(KeyCode.LeftArrow); // e sits in an inactive interaction layer
		Assert.Equal("a", handler.Current.name);
		Press(KeyCode.RightArrow);
		Assert.Equal("b", handler.Current.name);
		Assert.Equal(Vector3.one, a.localScale);
		Press(KeyCode.Return); // no character key went down: the condition vetoes
		Assert.Equal(0, clicksB);

		Press(KeyCode.DownArrow);
		Assert.Equal("d", handler.Current.name);
		Press(KeyCode.LeftArrow);
		Assert.Equal("c", handler.Current.name);
		Press(KeyCode.RightArrow); // the slider takes the direction and steps
		Assert.Equal("c", handler.Current.name);
		// One step of 1 over the range 0..10 gives a value of 0.1.
		Assert.Equal(0.1f, handler.Current.GetComponent<GuiSlidable>().Value, 4);
		// Up from c returns to a above it.
		Press(KeyCode.UpArrow);
		Assert.Equal("a", handler.Current.name);

		// With the side layer active, e to the left of a becomes reachable.
		menu.transform.Find("side").GetComponent<GuiInteractionLayer>().IsActive = true;
		Press(KeyCode.LeftArrow);
		Assert.Equal("e", handler.Current.name);
	}

	/// <summary>
	/// Each child carries one applier that reads a named value: a string, a float formatted 0.0, an
	/// index into three strings, a matched string, a bool and a float that show or hide a child,
	/// and a list that copies the Row template per item. The meter's empty child starts inactive,
	/// and its range is 0..0 with _hideInRange false.
	/// </summary>
	const string Panel = """
	{"type": "GameObject", "name": "Panel",
	 "components": [{"type": "GuiWindow", "fields": {"_trackerId": "panel"}}],
	 "children": [
	  {"name": "title", "components": [{"type": "GuiNode", "fields": {"_trackerId": "title"}}, {"type": "TextMesh"},
	    {"type": "GuiStringApplier", "fields": {"_dataName": "title", "_text": {"ref": "title"}}}]},
	  {"name": "time", "components": [{"type": "TextMesh"},
	    {"type": "GuiFloatStringApplier", "fields": {"_dataName": "time", "_mesh": {"ref": "time"}, "_format": "0.0"}}]},
	  {"name": "rank", "components": [{"type": "TextMesh"},
	    {"type": "GuiStringIndexApplier", "fields": {"_dataName": "rank", "_text": {"ref": "rank"}, "_strings": ["bronze", "silver", "gold"]}}]},
	  {"name": "mode", "components": [{"type": "TextMesh"},
	    {"type": "GuiStringMatchApplier", "fields": {"_dataName": "mode", "_text": {"ref": "mode"}, "_values": [{"value": "hard", "result": "Hard!"}]}}]},
	  {"name": "lock", "components": [{"type": "GuiBoolHiderApplier", "fields": {"_dataName": "locked", "_hideObj": {"ref": "lock/icon"}}}],
	   "children": [{"name": "icon"}]},
	  {"name": "meter", "components": [{"type": "GuiFloatHiderApplier", "fields": {"_dataName": "fill", "_hideObj": {"ref": "meter/empty"}, "_range": {"_min": 0, "_max": 0}, "_hideInRange": false}}],
	   "children": [{"name": "empty", "active": false}]},
	  {"name": "rows", "components": [{"type": "GuiNode", "fields": {"_trackerId": "rows"}},
	    {"type": "GuiListApplier", "fields": {"_dataName": "rows", "_listObject": {"ref": "rows/Row"}}}],
	   "children": [{"name": "Row", "components": [{"type": "GuiNode"}, {"type": "GuiTagApplier", "fields": {"_dataName": "tag"}},
	     {"type": "GuiClickable"}, {"type": "GuiClickEventApplier", "fields": {"_dataName": "click", "_clickable": {"ref": "rows/Row"}}},
	     {"type": "TextMesh"}, {"type": "GuiStringApplier", "fields": {"_dataName": "label", "_text": {"ref": "rows/Row"}}}]}]}
	 ]}
	""";

	static GuiContentData Content(params object[] pairs)
	{
		GuiContentData data = new GuiContentData();
		// Pairs are a name then a value; a trailing name with no value is ignored because i + 1
		// must stay in range.
		for (int i = 0; i + 1 < pairs.Length; i += 2) data.SetValue((string)pairs[i], pairs[i + 1]);
		return data;
	}

	static List<GuiContentData> Rows(GuiNode.OnVoidFunc click, params string[] tags)
	{
		List<GuiContentData> rows = new List<GuiContentData>();
		// Each row gets its tag, the tag upper-cased as its label, and a click binding that passes
		// the tag to click.
		foreach (string tag in tags) rows.Add(Content("tag", tag, "label", tag.ToUpper(), "click", new GuiNode.VoidBinding(click, tag)));
		return rows;
	}

	static string Text(GameObject root, string path) { return root.transform.Find(path).GetComponent<TextMesh>().text; }

	[Fact]
	public void ConnectingTracksNodesAndAppliesContentToEachApplier()
	{
		TestScene.Fresh();
		GameObject panel = Spawn(Panel);
		Engine.Step();
		var clicked = new List<object>();
		// Connect applies the content to every applier under the panel and returns the nodes
		// tracked by id.
		GuiBindData bind = GuiNode.Connect(panel, new GuiBindInData(Content(
			"title", "Extras", "time", 2.25f, "rank", 7, "mode", "hard", "locked", true, "fill", 0f,
			"rows", Rows(ctx => clicked.Add(ctx), "a", "b", "c"))));

		Assert.Same(panel.GetComponent<GuiWindow>(), bind.GetTracker<GuiWindow>("panel"));
		Assert.Null(bind.GetTracker("nothing"));
		Assert.Null(bind.GetTrackerEvent<IGuiOnclick>("title")); // a node without a clickable
		Assert.Equal("Extras", Text(panel, "title"));
		Assert.Equal(2.25f.ToString("0.0"), Text(panel, "time"));
		Assert.Equal("gold", Text(panel, "rank")); // the index is clamped to the last string
		// hard matches a listed value, so its result is shown.
		Assert.Equal("Hard!", Text(panel, "mode"));
		// locked true shows the icon; fill 0 lies in 0..0, so with _hideInRange false the empty
		// marker is shown.
		Assert.True(panel.transform.Find("lock/icon").gameObject.activeSelf);
		Assert.True(panel.transform.Find("meter/empty").gameObject.activeSelf);

		GuiNode rows = bind.GetTracker("rows");
		// The list keeps Row for the first item and names its copies Row2 and Row3.
		Assert.Equal(new[] { "A", "B", "C" }, new[] { Text(panel, "rows/Row"), Text(panel, "rows/Row2"), Text(panel, "rows/Row3") });
		GuiNode b = rows.GetNodeByTag("b");
		Assert.Equal("Row2", b.name);
		// Clicking the second row calls the bound function with its tag, b.
		b.GetEvent<GuiClickable>().SendClick();
		Assert.Equal(new object[] { "b" }, clicked);

		// Unknown names leave an element as it is; a shorter list hides the rows it no longer needs.
		panel.GetComponent<GuiWindow>().ApplyContent(Content("mode", "easy", "locked", false, "fill", 0.5f, "rows", Rows(null, "c")), true);
		Assert.Equal("Extras", Text(panel, "title"));
		// easy matches no entry and is shown as given.
		Assert.Equal("easy", Text(panel, "mode"));
		// locked false hides the icon; fill 0.5 lies outside 0..0 and hides the marker.
		Assert.False(panel.transform.Find("lock/icon").gameObject.activeSelf);
		Assert.False(panel.transform.Find("meter/empty").gameObject.activeSelf);
		Assert.False(panel.transform.Find("rows/Row2").gameObject.activeSelf);
		// Tags follow the new content: b is gone and c now sits on the first Row.
		Assert.Null(rows.GetNodeByTag("b"));
		Assert.Equal("Row", rows.GetNodeByTag("c").name);
	}

	/// <summary>
	/// The slider, ranging over 0..1, sets which items the partial list shows, two per view; each
	/// row pushes the slider when the selection moves past the edge of the view, and its pusher
	/// state comes from the data.
	/// </summary>
	const string Scroller = """
	{"type": "GameObject", "name": "Scroller",
	 "components": [{"type": "GuiSelectionHandler", "fields": {"_data": {"asset": "Menus/SelectionData"}}}],
	 "children": [
	  {"name": "slider", "position": [5, 0, 0], "components": [{"type": "GuiSlidable", "fields": {"_range": {"_min": 0, "_max": 1}, "_step": 1, "_slideMask": [0, 1]}}]},
	  {"name": "list", "components": [{"type": "GuiMenuList", "fields": {"_offset": [0, -1, 0]}},
	    {"type": "GuiPartialListApplier", "fields": {"_dataName": "items", "_listObject": {"ref": "list/Row"}, "_itemsPerView": 2, "_slideValue": {"ref": "slider"}}}],
	   "children": [{"name": "Row", "components": [{"type": "GuiSelectionObject", "fields": {"_startSelected": true}}, {"type": "GuiLayoutObject"},
	     {"type": "GuiSliderPusherObject", "fields": {"_slidable": {"ref": "slider"}}},
	     {"type": "GuiSliderPusherApplier", "fields": {"_dataName": "pusherState", "_pusherObject": {"ref": "list/Row"}}},
	     {"type": "TextMesh"}, {"type": "GuiStringApplier", "fields": {"_dataName": "label", "_text": {"ref": "list/Row"}}}]}]}
	 ]}
	""";

	[Fact]
	public void APartialListScrollsWhenTheSelectionPushesPastItsEdge()
	{
		TestScene.Fresh();
		GameObject root = Spawn(Scroller);
		Engine.Step();
		var items = new List<GuiContentData>();
		foreach (string s in new[] { "one", "two", "three", "four" }) items.Add(Content("label", s));
		// ApplyData binds the four labels, and after a step the first row is selected.
		GuiNode.ApplyData(root, Content("items", items));
		GuiSelectionHandler handler = root.GetComponent<GuiSelectionHandler>();
		Engine.Step();
		Assert.Equal("one", handler.Current.GetComponent<TextMesh>().text);

		// The first Down moves within the view, to two.
		Press(KeyCode.DownArrow);
		Assert.Equal("two", handler.Current.GetComponent<TextMesh>().text);
		Press(KeyCode.DownArrow); // the last row in view pushes the slider: the view scrolls by one
		Assert.Equal("three", Text(root, "list/Row2"));
		Assert.Equal("two", Text(root, "list/Row"));
		// Two more presses reach four at the bottom of the view, and the slider stands at its
		// maximum of 1.
		Press(KeyCode.DownArrow);
		Press(KeyCode.DownArrow);
		Assert.Equal("four", Text(root, "list/Row2"));
		Assert.Equal(1f, root.transform.Find("slider").GetComponent<GuiSlidable>().Value);
		// Up moves back to the top row and then pushes the view up by one, so the top row shows
		// two.
		Press(KeyCode.UpArrow);
		Press(KeyCode.UpArrow);
		Assert.Equal("two", Text(root, "list/Row"));

		// An empty list hides every row, with several items per view or one.
		GuiNode.ApplyData(root, Content("items", new List<GuiContentData>()));
		Assert.False(root.transform.Find("list/Row").gameObject.activeSelf);
		// A copy with one item per view, spawned and bound without a step.
		GameObject single = Spawn(Scroller.Replace("\"_itemsPerView\": 2", "\"_itemsPerView\": 1"));
		GuiNode.ApplyData(single, Content("items", new List<GuiContentData>()));
		Assert.False(single.transform.Find("list/Row").gameObject.activeSelf);
	}
}
