/*
 * Rotates world rotation by _angle degrees about _axis, negated for an out play. When _absAxis is
 * false, the axis is taken in the target's local space and converted once at record time. DoUpdate
 * applies angle × t about that stored axis on top of the start rotation. Because the angle is
 * scaled rather than slerped between rotations, a 270° setting turns the full way. For example,
 * 90° at t 0.5 gives 45°.
 */
using UnityEngine;

public class ObjectTransformerRotate : ObjectTransformerBase
{
	[SerializeField]
	private AnimationCurve _curve;
	[SerializeField]
	private Vector3 _axis = Vector3.up;
	[SerializeField]
	private float _angle = 90f;
	[SerializeField]
	private bool _absAxis = true;

	private float realAng;
	private Vector3 realAxis;

	private Quaternion startRot;
	private Quaternion endRot;

	public override void RecordStates(Transform target, bool dir)
	{
		startRot = target.rotation;

		Vector3 axis = _axis;
		float angle = (dir ? _angle : -_angle);

		if (!_absAxis)
		{
			axis = target.TransformDirection(axis);
		}

		realAxis = axis;
		// The end rotation is kept only for ApplyState; DoUpdate rebuilds from realAng and
		// realAxis.
		endRot = Quaternion.AngleAxis(angle, axis) * startRot;
		realAng = angle;
	}
	public override void ApplyState(Transform target, bool endState)
	{
		target.rotation = (endState ? endRot : startRot);
	}
	public override void DoUpdate(Transform target, float t, bool isIn)
	{
		if (_curve != null && _curve.length > 1)
		{
			t = _curve.Evaluate(t);
		}
		float newAng = realAng * t;
		target.rotation = Quaternion.AngleAxis(newAng, realAxis) * startRot;
	}
}
