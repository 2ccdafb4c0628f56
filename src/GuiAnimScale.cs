/*
 * Scales a transform's local scale between two factors, each combined with the scale captured when
 * the state is made, with an optional easing curve.
 */
using UnityEngine;

public class GuiAnimScale : GuiAnimTransform
{
	[SerializeField]
	private AnimationCurve _curve;
	
	[SerializeField]
	private Vector3 _startScale = Vector3.one;
	
	[SerializeField]
	private Vector3 _endScale = Vector3.one;
	
	class State
	{
		public Transform target;
		public Vector3 startScale;
		public Vector3 endScale; 
	} 
	
	protected override object MakeTransformState(GuiAnimator owner, GuiAnimTransform realNode, bool asRef)
	{
		
		// The factors are applied to the scale the target has now, so with the defaults of one the
		// target keeps its current size.
		Vector3 S = MathUtility.CompMul(_startScale, realNode.Target.localScale);
		Vector3 E = MathUtility.CompMul(_endScale, realNode.Target.localScale);
	
		return new State() { target = realNode.Target, startScale = S, endScale = E }; 		
	}
	
	protected override void DoStartAnim (object state)
	{
		State S = (State)state;
		S.target.localScale = S.startScale;
	}

	protected override void DoEndAnim (object state)
	{
		State S = (State)state;
		S.target.localScale = S.endScale; 
	}

	protected override void DoUpdateAnim (float t, object state)
	{
		if(_curve != null && _curve.length > 1)
		{
			t = _curve.Evaluate(t);
		}
		State S = (State)state;
		// The blend is not clamped: with start (1,1,1), end (2,2,2) and a curve value of 1.2 the
		// scale becomes (2.2,2.2,2.2).
		S.target.localScale = S.startScale + (S.endScale - S.startScale) * t;
	}
}
