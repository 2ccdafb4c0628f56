/*
 * Shows an object while selected and hides it otherwise.
 */
using UnityEngine;


public class SE_Show : GuiSelectEffect
{
	[SerializeField]
	GameObject			_showObj;
	[SerializeField]
	bool				_hideOnActivate;



	protected override void DoEnable (GuiSelectionObject forObject)
	{
		DoShow (false);
	}




	void	DoShow (bool show)
	{
		// XOR inverts the result when _hideOnActivate is set: activation then hides _showObj,
		// while Enable and deactivation show it.
		_showObj.SetActive (show ^ _hideOnActivate);
	}



	protected override void DoActivate (bool quick)
	{
		DoShow (true);
	}
	protected override void DoDeactivate ()
	{
		DoShow (false);
	}
}
