/*
 * Checks MappedInput: button down and up events, and the move direction taken from direction keys
 * or an analog axis, with repeats. It also checks priority layers among listeners and the saving
 * and loading of remapped keys. MakePad builds a new input asset with its own buttons on each
 * call, so the tests share no mapping. Keys and axes are set through Input.SetKey and
 * Input.SetAxis and read after Engine.Step or Press.
 */
using static TestScene;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class InputTests
{
	class Pad
	{
		public MappedInput input;
		/// <summary>
		/// horz is kept so a listener can be put on the axis button; the vertical axis is only
		/// passed to the asset.
		/// </summary>
		public InputButton confirm, cancel, up, right, down, left, horz;
	}

	static InputButton Button(string name, params KeyCode[] keys)
	{
		return TestScene.Asset<InputButton>(name, "_baseButton", new InputButton.ButtonData { buttons = keys });
	}

	static InputButton Axis(string name, string axis)
	{
		return TestScene.Asset<InputButton>(name, "_baseButton", new InputButton.ButtonData { axes = new[] { axis } });
	}

	/// <summary>An input asset as the game's data sets one up: confirm, cancel, four directions and two axes.</summary>
	static Pad MakePad()
	{
		var p = new Pad
		{
			confirm = Button("Confirm", KeyCode.Return),
			cancel = Button("Cancel", KeyCode.Escape),
			up = Button("Up", KeyCode.UpArrow),
			right = Button("Right", KeyCode.RightArrow),
			down = Button("Down", KeyCode.DownArrow),
			left = Button("Left", KeyCode.LeftArrow),
		};
		var vert = Axis("Vertical", "Vertical");
		var horz = p.horz = Axis("Horizontal", "Horizontal");
		// The direction buttons appear both in _allButtons and in their own slots, and _saver is a
		// new blank SaverOwner.
		p.input = TestScene.Asset<MappedInput>("Input",
			"_allButtons", new[] { p.confirm, p.cancel, p.up, p.right, p.down, p.left, vert, horz },
			"_upBtn", p.up, "_rightBtn", p.right, "_downBtn", p.down, "_leftBtn", p.left,
			"_vertAxis", vert, "_horzAxis", horz,
			"_saver", ScriptableObject.CreateInstance<SaverOwner>());
		return p;
	}

	[Fact]
	public void HeldKeysGiveButtonEventsAndMoveDirectionsFrameByFrame()
	{
		TestScene.Fresh();
		var p = MakePad();
		int downs = 0, ups = 0, axisDowns = 0;
		var moves = new List<KeyValuePair<Vector2, bool>>();
		p.input.RegisterButtonDown(p.confirm, b => { Assert.Same(p.confirm, b); downs++; });
		p.input.RegisterButtonUp(p.confirm, b => ups++);
		p.input.RegisterMoveDir((dir, repeat) => moves.Add(new KeyValuePair<Vector2, bool>(dir, repeat)));
		p.input.RegisterButtonDown(p.horz, b => axisDowns++);

		Input.SetKey(KeyCode.Return, true);
		Engine.Step();
		Assert.Equal(1, downs);
		Engine.Step();
		// A held key reports down once, not once per frame.
		Assert.Equal(1, downs);
		Assert.Equal(0, ups);
		Input.SetKey(KeyCode.Return, false);
		Engine.Step();
		Assert.Equal(1, ups);

		Input.SetKey(KeyCode.RightArrow, true);
		Input.SetKey(KeyCode.UpArrow, true);
		Engine.Step();
		// Right and up together give (1, 1), not a vector of unit length.
		Assert.Equal(new Vector2(1f, 1f), p.input.GetMoveDir());
		Assert.Equal(new[] { new KeyValuePair<Vector2, bool>(new Vector2(1f, 1f), false) }, moves);

		// Held past the repeat delay (0.5 s), the direction is sent again as a repeat.
		Engine.Run(0.6f);
		Assert.Contains(new KeyValuePair<Vector2, bool>(new Vector2(1f, 1f), true), moves);

		Input.SetKey(KeyCode.RightArrow, false);
		Input.SetKey(KeyCode.UpArrow, false);
		Engine.Step();
		// Releasing both keys sends a zero direction that is not a repeat.
		Assert.Equal(new KeyValuePair<Vector2, bool>(Vector2.zero, false), moves[moves.Count - 1]);

		// With no direction key held, the analog axis gives the direction.
		Input.SetAxis("Horizontal", -0.8f);
		Engine.Step();
		Assert.Equal(new KeyValuePair<Vector2, bool>(new Vector2(-0.8f, 0f), false), moves[moves.Count - 1]);
		// Moving the axis fires no confirm down.
		Assert.Equal(1, downs);
		Assert.Equal(1, axisDowns); // an axis button goes down once, as its axis leaves zero
	}

	[Fact]
	public void AHigherLayerSilencesLowerOnesUntilAllItsListenersStop()
	{
		TestScene.Fresh();
		var p = MakePad();
		int low = 0, high = 0;
		p.input.RegisterButtonDown(p.confirm, b => low++);
		var lowMouse = p.input.GetMouseListener();
		// The trailing 10 puts these listeners on a higher layer than the ones registered without
		// a number.
		var highButton = p.input.RegisterButtonDown(p.confirm, b => high++, 10);
		var highMouse = p.input.GetMouseListener(10);

		Press(KeyCode.Return);
		Assert.Equal(1, high);
		Assert.Equal(0, low);
		Assert.True(highMouse.IsActive);
		Assert.False(lowMouse.IsActive);

		// The mouse listener's tag alone still holds the layer.
		highButton.Stop();
		Press(KeyCode.Return);
		Assert.Equal(1, high);
		Assert.Equal(0, low);
		Assert.True(highMouse.IsActive);

		highMouse.Stop();
		Press(KeyCode.Return);
		Assert.Equal(1, high);
		Assert.Equal(1, low);
		Assert.True(lowMouse.IsActive);
	}

	[Fact]
	public void RemappedKeysAreSavedAndLoadedAndOthersGoBackToDefaults()
	{
		TestScene.Fresh();
		// One store is shared, so the second pad loads what the first one saved.
		var store = new RealDataSaver("global");
		var first = MakePad();
		first.confirm.AddKey(KeyCode.Space);
		first.confirm.AddKey(KeyCode.Z);
		first.input.SaveMapping(store);

		var p = MakePad();
		p.cancel.AddKey(KeyCode.X);
		// Loading gives confirm the saved Space and Z; cancel is absent from the store, so it
		// drops its unsaved X and returns to Escape.
		p.input.LoadMapping(store);

		Assert.Equal(new[] { KeyCode.Space, KeyCode.Z }, p.confirm.Data.buttons);
		Assert.Equal(new[] { KeyCode.Escape }, p.cancel.Data.buttons);
		Assert.False(p.cancel.WantsSave);

		var pressed = new List<InputButton>();
		p.input.RegisterButtonDown(new[] { p.confirm, p.cancel }, b => pressed.Add(b));
		Press(KeyCode.Return);
		Press(KeyCode.X);
		// Return and X no longer fire, while Z and Escape do.
		Assert.Empty(pressed);
		Press(KeyCode.Z);
		Press(KeyCode.Escape);
		Assert.Equal(new[] { p.confirm, p.cancel }, pressed);
	}
}
