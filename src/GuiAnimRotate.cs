/*
 * Turns a transform's local rotation from one Euler offset to another, both applied on top of the
 * local rotation captured when the state is made, blending with a quaternion slerp and an optional
 * easing curve.
 */
using UnityEngine;

public class GuiAnimRotate : GuiAnimTransform
{
	[SerializeField]
	private AnimationCurve _curve; 
	
	[SerializeField]
	private Vector3 _startRot = Vector3.zero;
	
	[SerializeField]
	private Vector3 _endRot = Vector3.zero;
	
	
	class State
	{
		public State(Transform target, Quaternion start, Quaternion end)
		{
			this.target = target; 
			this.startRot = start; 
			this.endRot = end;
		}
		public Transform target;
		public Quaternion startRot;
		public Quaternion endRot; 
	}
	
	protected override object MakeTransformState(GuiAnimator owner, GuiAnimTransform realNode, bool asRef)
	{
		// The offset is multiplied on the right, so it is applied in the target's own local frame.
		Quaternion S = realNode.Target.localRotation * Quaternion.Euler(_startRot);
		Quaternion E = realNode.Target.localRotation * Quaternion.Euler(_endRot); 
		return new State(realNode.Target, S, E); 
	}
	
	private void SetRotation(Quaternion rot, State state)
	{
		state.target.localRotation = rot; 
	}
	
	protected override void DoStartAnim (object state)
	{
		State S = (State)state;
		SetRotation(S.startRot, S);
	}

	protected override void DoEndAnim (object state)
	{
		State S = (State)state;
		SetRotation(S.endRot, S); 
	}

	protected override void DoUpdateAnim (float t, object state)
	{
		State S = (State)state;
		
		// A curve needs at least two keys to be used; Quaternion.Slerp clamps k to 0..1, so curve
		// values outside that range do not overshoot here, unlike the position and scale nodes.
		float k = (_curve != null && _curve.length > 1) ? _curve.Evaluate(t) : t;
		SetRotation(Quaternion.Slerp(S.startRot, S.endRot, k), S); 
	}
	
}
