/*
 * An asset holding the mapped input, the confirm, cancel and hotkey button lists, and the overlay
 * camera name.
 */
using UnityEngine;

[PersistentScriptableObject]
public class GuiSelectionHandlerData : ScriptableObject
{
	[SerializeField]
	MappedInput			_input;
	[SerializeField]
	InputButton[]		_confirmBtns;
	[SerializeField]
	InputButton[]		_cancelButtons;
	[SerializeField]
	InputButton[]		_hotkeys;

	[SerializeField]
	string				_cameraName	= "OverlayCamera";



	public MappedInput			Input			{ get { return _input; } }
	/// <summary>
	/// The getters return the stored arrays themselves, not copies, so a caller that changes an
	/// element changes the asset's data.
	/// </summary>
	public InputButton[]		GetConfirmBtns ()
	{
		return _confirmBtns;
	}
	public InputButton[]		GetCancelButtons ()
	{
		return _cancelButtons;
	}
	public InputButton[] GetHotkeyButtons ()
	{
		return _hotkeys;
	}

	public string		CameraName		{ get { return _cameraName; } }
}
