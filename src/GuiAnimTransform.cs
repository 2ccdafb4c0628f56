/*
 * Base for transform animations: a missing target defaults to this node's own transform at init,
 * and a referenced node is accepted only if it is also a transform node.
 */
using UnityEngine;

public abstract class GuiAnimTransform : GuiAnimNode
{
	
	[SerializeField]
	private Transform _target; 
	public Transform Target {
		get { return _target; }
	}
	
	protected override void DoInit (GuiAnimator owner)
	{
		// Init must run on a node before its Target is read when a state is made, or Target may
		// still be null.
		if(_target == null)
			_target = transform;
	}

		
	override protected bool CanApplyState (GuiAnimNode realNode)
	{
		return realNode != null && realNode is GuiAnimTransform;
	}
	
	override protected object DoMakeState (GuiAnimator owner, GuiAnimNode realNode, bool asRef)
	{
		return MakeTransformState(owner, (GuiAnimTransform)realNode, asRef);
	}	
	
	abstract protected object MakeTransformState(GuiAnimator owner, GuiAnimTransform realNode, bool asRef); 
	
}
