/*
 * Wraps another node and hands it a damped, oscillating progress value in place of the raw one;
 * start and end pass straight through to the wrapped node's own state.
 */
using UnityEngine;


public class GuiAnimBounce : GuiAnimNode
{
	[SerializeField]
	private GuiAnimNode _realNode;
	
	// higher the bounce, the more it wags back and forth 
	[SerializeField]
	private float _bounce = 4;
	
	// higher the snap, the more the transition is "snappy" at the end 
	[SerializeField]
	private float _snap = 2;
	
	[SerializeField]
	private float _thresh = 0.001f;
	
	private float scale;
	
	
	class State
	{
		public GuiAnimNode node;
		public object state;
	}
	
	protected override void DoInit (GuiAnimator owner)
	{
		// This is the decay rate of the bounce envelope: the defaults _thresh 0.001 and _snap 2
		// give ln(0.001)/-2 ≈ 3.45.
		scale = Mathf.Log(_thresh) / -_snap;
		
		_realNode.Init(owner);
	}

	protected override bool CanApplyState (GuiAnimNode realNode)
	{
		return true; 
	}

	protected override object DoMakeState (GuiAnimator owner, GuiAnimNode baseNode, bool asRef)
	{
		return new State() { node = _realNode, state = _realNode.MakeState(owner, asRef) };
	}

	protected override void DoStartAnim (object state)
	{
		State S = (State)state;
		S.node.StartAnim(S.state); 
	}

	protected override void DoEndAnim (object state)
	{
		State S = (State)state;
		S.node.EndAnim(S.state); 
	}

	protected override void DoUpdateAnim (float t, object state)
	{
		State S = (State)state; 
		// At t=0 the result is 0. At t=1 with _bounce 4 the cosine is back at 1, so the result is
		// 1-Exp(-3.45) ≈ 0.968, after swinging past 1 in between.
		t = 1-Mathf.Cos(t * _bounce * 3.1415926f * 2) * Mathf.Exp(-t * scale);
		
		if(S != null)
			S.node.UpdateAnim(t, S.state); 
	}
}
