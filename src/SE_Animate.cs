/*
 * A selection effect that plays a GuiAnimator while selected and stops it on deselection. When no
 * animator is assigned, it takes the one on the selected object.
 */
using UnityEngine;


public class SE_Animate : GuiSelectEffect
{
	[SerializeField]
	GuiAnimator		_animator;


	protected override void DoEnable (GuiSelectionObject forObject)
	{
		if (_animator == null)
		{
			_animator	= forObject.GetComponent <GuiAnimator> ();
		}
	}

	protected override void DoActivate (bool quick)
	{
		if (_animator != null)
		{
			_animator.PlayAnim (false);
		}
	}

	protected override void DoDeactivate ()
	{
		if (_animator != null)
		{
			_animator.StopAnim ();
		}
	}
}
