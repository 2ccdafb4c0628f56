/*
 * A flag that, when false, makes GuiSelectionObject components beneath it report themselves
 * inactive.
 */
using UnityEngine;


public class GuiInteractionLayer : MonoBehaviour
{
	[SerializeField]
	bool		_isActive	= true;


	public bool		IsActive			{ get { return _isActive; } set { _isActive = value; } }
}
