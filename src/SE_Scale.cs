/*
 * Multiplies the object's scale by _scale on selection, relative to the scale captured at Enable,
 * and restores that scale on deselection.
 */
using UnityEngine;


public class SE_Scale : GuiSelectEffect
{
	[SerializeField]
	Vector3				_scale	= Vector3.one;

	Vector3				baseScale;


	protected override void DoEnable (GuiSelectionObject forObject)
	{
		baseScale	= transform.localScale;
	}
	protected override void DoActivate (bool quick)
	{
		transform.localScale	= MathUtility.CompMul (baseScale, _scale);
	}
	protected override void DoDeactivate ()
	{
		transform.localScale	= baseScale;
	}
}
