/*
 * Swaps a renderer's shared material to _mat on selection and back to the material captured at
 * Enable on deselection.
 */
using UnityEngine;


public class SE_Material : GuiSelectEffect
{
	[SerializeField]
	Renderer			_target;
	[SerializeField]
	Material			_mat;

	Material			baseMat;



	protected override void DoEnable (GuiSelectionObject forObject)
	{
		baseMat		= _target.sharedMaterial;
	}
	protected override void DoActivate (bool quick)
	{
		_target.sharedMaterial	= _mat;
	}
	protected override void DoDeactivate ()
	{
		_target.sharedMaterial	= baseMat;
	}
}
