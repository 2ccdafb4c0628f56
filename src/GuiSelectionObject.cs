/*
 * Makes an object selectable under a GuiSelectionHandler found in its parents, and drives every
 * GuiSelectEffect in its children on select and deselect. On each enable it asks the handler to
 * rebuild its selection lists. Active combines activity in the hierarchy, the disabled flag and
 * the parent layer's IsActive.
 */
using UnityEngine;


public class GuiSelectionObject : MonoBehaviour
{
	[SerializeField]
	bool						_disabled;
	[SerializeField]
	bool						_startSelected;

	GuiSelectionHandler			handler;
	GuiSelectEffect[]			selectEffects;
	GuiInteractionLayer			interlayer;
	bool						checkedLayer;



	public bool		Active
	{
		get
		{
			return gameObject.activeInHierarchy && !_disabled &&
				(interlayer == null || interlayer.IsActive);
		}
	}





	GuiSelectEffect[]		GetSelectedEffects ()
	{
		if (selectEffects == null)
		{
			selectEffects	= GetComponentsInChildren <GuiSelectEffect> ();
			// Effects are gathered and enabled only once, so effects added to children later are
			// never picked up.
			for (int i = selectEffects.Length - 1; i >= 0; --i)
			{
				selectEffects[i].Enable (this);
			}
		}
		return selectEffects;
	}



	void		OnEnable ()
	{
		if (!checkedLayer)
		{
			// The parent layer is searched only on the first enable; a layer that appears after
			// reparenting is not found.
			checkedLayer	= true;
			interlayer		= transform.FindInParents <GuiInteractionLayer> ();
		}
		if (handler == null)
		{
			handler	= transform.FindInParents <GuiSelectionHandler> ();
		}
		if (handler != null)
		{
			handler.InvalidateSelectionLists ();
		}
		if (selectEffects == null)
		{
			GetSelectedEffects ();
		}
	}






	public bool		PrioSelection
	{
		get { return _startSelected; }
		set { _startSelected = value; }
	}
	public bool		IsSelected			{ get; private set; }
	public void		Select (bool quick)
	{
		// Selecting clears the start-selected flag, so it only applies until the first selection.
		PrioSelection	= false;
		IsSelected		= true;

		GuiSelectEffect[]		effects	= GetSelectedEffects ();

		if (effects != null)
		{
			for (int i = effects.Length - 1; i >= 0; --i)
			{
				effects[i].ActivateEffect (quick);
			}
		}
	}
	public void Deselect ()
	{
		IsSelected			= false;

		GuiSelectEffect[]		effects	= GetSelectedEffects ();
		if (effects != null)
		{
			for (int i = effects.Length - 1; i >= 0; --i)
			{
				effects[i].DeactivateEffect ();
			}
		}
	}
}
