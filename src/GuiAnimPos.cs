/*
 * Moves a transform between two offsets from the position it had when the state was made, in local
 * or world space according to _local, with an optional easing curve.
 */
using UnityEngine;

public class GuiAnimPos : GuiAnimTransform
{

	[SerializeField]
	private AnimationCurve _curve; 
	
	[SerializeField]
	private Vector3 _startOffset = Vector3.zero;  
	
	[SerializeField]
	private Vector3 _endOffset = Vector3.zero;	
	
	[SerializeField]
	private bool _local = true;
	
	class State
	{
		public Transform target;
		public Vector3 startPos;
		public Vector3 endPos; 
	}
	
	
	protected override object MakeTransformState(GuiAnimator owner, GuiAnimTransform realNode, bool asRef)
	{
		Vector3 S, E; 
		if(_local)
		{
			// Offsets are added to the position at state creation, so with both offsets zero the
			// start and end match the current position and nothing moves.
			S = realNode.Target.localPosition + _startOffset;
			E = realNode.Target.localPosition + _endOffset;
		}
		else
		{
			S = realNode.Target.position + _startOffset;
			E = realNode.Target.position + _endOffset; 
		}
		return new State() { target = realNode.Target, startPos = S, endPos = E }; 
	}
	
	private void SetPos(Vector3 P, State state)
	{
		// _local is read from this node at call time, while the positions were captured from the
		// referenced node's target.
		if(_local)
			state.target.localPosition = P;
		else
			state.target.position = P; 
	}
	
	protected override void DoEndAnim (object state)
	{
		State S = (State)state;
		SetPos(S.endPos, S); 
	}
	
	protected override void DoUpdateAnim (float t, object state)
	{
		// A curve with fewer than two keys is ignored and t is used as is; e.g. t=0.25 from
		// (0,0,0) to (4,0,0) gives (1,0,0).
		if(_curve != null && _curve.length > 1)
		{
			t = _curve.Evaluate(t);
		}
		State S = (State)state;
		SetPos(S.startPos + (S.endPos - S.startPos) * t, S);
	}	
		
	protected override void DoStartAnim (object state)
	{
		State S = (State)state;
		SetPos(S.startPos, S);
	}
}
