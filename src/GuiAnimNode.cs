/*
 * Base for animation nodes: each builds its own state object per run, and the public start, update
 * and end calls forward to the subclass only when that state is not null. With asRef, a node looks
 * up the owner's node of the same reference name and builds its state against it when compatible,
 * otherwise against itself.
 */
using UnityEngine;

public abstract class GuiAnimNode: MonoBehaviour
{
	[SerializeField]
	private string _refName;
	
	public string RefName {
		// Falls back to the GameObject name when no reference name is set.
		get { return (string.IsNullOrEmpty(_refName)) ? ( name ) : (_refName); }
	}
	
	public object MakeState(GuiAnimator owner, bool asRef)
	{
		if(asRef)
		{

			GuiAnimNode realNode = owner.GetNodeByReference(RefName);
			// Subclasses that return true unconditionally accept any result here, including null.
			if(CanApplyState(realNode))
				return DoMakeState(owner, realNode, true); 
		}
		return DoMakeState(owner, this, false); 
	}
	
	abstract protected bool CanApplyState(GuiAnimNode realNode); 
	abstract protected object DoMakeState(GuiAnimator owner, GuiAnimNode realNode, bool asRef); 

	protected virtual void DoInit(GuiAnimator owner)
	{
	}
	
	public void Init(GuiAnimator owner)
	{
		DoInit(owner);
	}
	abstract protected void DoStartAnim(object state); 

	abstract protected void DoEndAnim(object state); 

	abstract protected void DoUpdateAnim(float t, object state); 


	public void StartAnim(object state)
	{
		if(state != null)
			DoStartAnim(state); 
	}
	
	public void EndAnim(object state)
	{
		if(state != null)
			DoEndAnim(state); 
	}
	
	public void UpdateAnim(float t, object state)
	{
		if(state != null)
			DoUpdateAnim(t, state); 
	}
	
}
