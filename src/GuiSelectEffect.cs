/*
 * Base for selection effects. Enable, ActivateEffect and DeactivateEffect forward to virtual hooks
 * that do nothing by default, so subclasses override only what they need.
 */
using UnityEngine;


public abstract class GuiSelectEffect : MonoBehaviour
{
	public void	Enable (GuiSelectionObject forObject)
	{
		DoEnable (forObject);
	}

	protected virtual void	DoEnable (GuiSelectionObject forObject)
	{}


	public void	ActivateEffect (bool quick)
	{
		DoActivate (quick);
	}
	protected virtual void	DoActivate (bool quick)
	{ }


	public void DeactivateEffect ()
	{
		DoDeactivate ();
	}
	protected virtual void	DoDeactivate ()
	{ }
}
