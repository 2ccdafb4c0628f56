/*
 * Base for overlay windows shown for an entity. Show stores an optional done callback, activates
 * the object and calls the subclass's DoShow. Hide runs DoHide, deactivates the object and then
 * fires the stored callback once.
 */
using UnityEngine;

public abstract class EntityOverlayWindow : OverlayWindow
{
	private OnDoneFunc onDone;
	
	protected abstract void DoShow(Entity ent, string arg);
	
	protected virtual bool CheckCanShow(Entity ent)
	{
		return true;
	}
	
	public bool CanShow(Entity ent)
	{
		return CheckCanShow(ent);
	}
	
	public void Show(Entity ent, string arg, OnDoneFunc onDone = null)
	{
		this.onDone = onDone;
		gameObject.SetActive(true);
		DoShow(ent, arg);
	}
	
	protected virtual void DoHide()
	{
	}
	
	public void Hide()
	{
		DoHide();
		gameObject.SetActive(false);
		if (onDone != null)
		{
			// The field is cleared before the call, so a callback that calls Show again keeps its
			// new callback.
			OnDoneFunc oldFunc = onDone;
			onDone = null;
			oldFunc();
		}
	}

	public delegate void OnDoneFunc();
}
