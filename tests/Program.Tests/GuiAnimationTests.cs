/*
 * Checks GUI animators and layout groups built from JSON prefabs with GuiWidgetTests.Spawn. Anim
 * gives a window at (1, 2, 0) whose position animator runs for one second from a y offset of -4.
 * The local Steps advances 0.05 per step, so positions follow directly from step counts.
 */
using UnityEngine;
using Xunit;

[Collection("engine")]
public class GuiAnimationTests
{
	/// <summary>
	/// LOOP is replaced by the given loop mode name.
	/// </summary>
	static string Anim(string loop) { return """
	{"type": "GameObject", "name": "Window", "position": [1, 2, 0],
	 "components": [{"type": "GuiAnimator", "fields": {"_time": 1, "_loopMode": "LOOP", "_nodes": [{"ref": "", "component": "GuiAnimPos"}]}},
	   {"type": "GuiAnimPos", "fields": {"_startOffset": [0, -4, 0], "_endOffset": [0, 0, 0]}}]}
	""".Replace("LOOP", loop); }

	static void Steps(int count)
	{
		for (int i = 0; i < count; i++) Engine.Step(0.05f);
	}

	[Fact]
	public void AnAnimationMovesItsTargetOverItsTimeAndCallsOnDone()
	{
		TestScene.Fresh();
		GameObject window = GuiWidgetTests.Spawn(Anim("Dont"));
		GuiAnimator anim = window.GetComponent<GuiAnimator>();
		Engine.Step();
		int done = 0;

		anim.PlayAnim(false, () => done++);
		// Playing moves the window at once to its start offset, y 2 - 4 = -2.
		Assert.Equal(new Vector3(1, -2, 0), window.transform.localPosition);
		// 10 steps are 0.5 of the 1 second, halfway, so y is 0; 21 steps pass the end, so the
		// window sits at its end offset and onDone has run once.
		Steps(10);
		Assert.Equal(0f, window.transform.localPosition.y, 3);
		Assert.True(anim.IsPlaying);
		Steps(11);
		Assert.Equal(new Vector3(1, 2, 0), window.transform.localPosition);
		Assert.Equal(1, done);
		Assert.False(anim.IsPlaying);

		// A reverse play stopped early ends at its start: the begin hooks run, not the end hooks.
		anim.PlayAnim(true, () => done++);
		Steps(5);
		anim.StopAnim();
		Assert.Equal(new Vector3(1, -2, 0), window.transform.localPosition);
		// done reaches 2, so stopping still calls onDone.
		Assert.Equal(2, done);
	}

	[Fact]
	public void LoopRestartsAndPingPongTurnsBack()
	{
		TestScene.Fresh();
		GameObject loop = GuiWidgetTests.Spawn(Anim("Loop"));
		GameObject pingPong = GuiWidgetTests.Spawn(Anim("PingPong"));
		Engine.Step();
		loop.GetComponent<GuiAnimator>().PlayAnim();
		pingPong.GetComponent<GuiAnimator>().PlayAnim();

		// 25 steps are 1.25 seconds. Loop restarted at 1 and is 0.25 in: -2 + 4 * 0.25 = -1.
		// PingPong turned back at 1 and is 0.75 along: -2 + 4 * 0.75 = 1.
		Steps(25);
		Assert.Equal(-1f, loop.transform.localPosition.y, 3);
		Assert.Equal(1f, pingPong.transform.localPosition.y, 3);
		Assert.True(loop.GetComponent<GuiAnimator>().IsPlaying);
		Assert.True(pingPong.GetComponent<GuiAnimator>().IsPlaying);
	}

	[Fact]
	public void LayoutGroupsPlaceTheirObjectsInPriorityOrder()
	{
		TestScene.Fresh();
		GameObject root = GuiWidgetTests.Spawn("""
		{"type": "GameObject", "name": "Hud",
		 "children": [
		  {"name": "row", "components": [{"type": "GuiHorzLayout", "fields": {"_offset": [2, 0, 0], "_anchor": 0.5}}], "children": [
		    {"name": "x", "components": [{"type": "GuiLayoutObject", "fields": {"_prio": 5}}]},
		    {"name": "y", "components": [{"type": "GuiLayoutObject", "fields": {"_prio": 1}}]}]},
		  {"name": "grid", "components": [{"type": "GuiGridLayout", "fields": {"_gridWrap": 2}}], "children": [
		    {"name": "g1", "components": [{"type": "GuiLayoutObject"}]}, {"name": "g2", "components": [{"type": "GuiLayoutObject"}]},
		    {"name": "g3", "components": [{"type": "GuiLayoutObject"}]}]}
		 ]}
		""");
		Transform row = root.transform.Find("row");
		// y, with prio 1, is placed before x, with prio 5, one offset of 2 apart.
		Assert.Equal(new Vector3(-2, 0, 0), row.Find("y").localPosition);
		Assert.Equal(new Vector3(0, 0, 0), row.Find("x").localPosition);
		// The grid wraps after two per row: g2 goes right of g1, and g3 starts the next row down.
		Assert.Equal(new Vector3(0, -1, 0), root.transform.Find("grid/g3").localPosition);
		Assert.Equal(new Vector3(1, 0, 0), root.transform.Find("grid/g2").localPosition);

		row.Find("y").gameObject.SetActive(false);
		// Deactivating y lays the row out again at once, with x alone at -1.
		Assert.Equal(new Vector3(-1, 0, 0), row.Find("x").localPosition);
		root.transform.Find("grid/g3").SetParent(row, false); // a reparented object moves to its new group
		Engine.Step();
		// After a step g3 sits first in the row and x moves back to 0.
		Assert.Equal(new Vector3(-2, 0, 0), row.Find("g3").localPosition);
		Assert.Equal(new Vector3(0, 0, 0), row.Find("x").localPosition);
	}
}
