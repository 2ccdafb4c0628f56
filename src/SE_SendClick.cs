/*
 * Sends a click to a GuiClickable when the object is selected. The clickable comes from the field,
 * otherwise from the selected object, otherwise from this object.
 */
using UnityEngine;


public class SE_SendClick : GuiSelectEffect
{
	[SerializeField]
	GuiClickable		_clicker;

	protected override void	DoEnable (GuiSelectionObject forObject)
	{
		if (_clicker == null)
		{
			_clicker	= forObject.GetComponent <GuiClickable> ();
		}
		if (_clicker == null)
		{
			_clicker	= GetComponent <GuiClickable> ();
		}
	}
	protected override void	DoActivate (bool quick)
	{
		if (_clicker != null)
		{
			_clicker.SendClick ();
		}
	}
}
