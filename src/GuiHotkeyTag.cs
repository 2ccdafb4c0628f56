/*
 * A layer tag object that exposes a serialized input button as its hotkey.
 */
using UnityEngine;


public class GuiHotkeyTag : GuiLayerTagObject
{
	[SerializeField]
	InputButton				_hotkey;


	public InputButton		Hotkey			{ get { return _hotkey; } }
}
