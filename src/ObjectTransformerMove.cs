/*
 * Moves world position from a recorded start to a recorded end. The end is the start plus _offset
 * when _absOffset is set, otherwise _offset taken as a point in the target's local space. An out
 * direction negates the offset. The result is combined with the current position through
 * MathUtility.CompLerp using _mask.
 */
using UnityEngine;

public class ObjectTransformerMove : ObjectTransformerBase
{
	[SerializeField]
	private AnimationCurve _curve;
	[SerializeField]
	private Vector3 _offset = Vector3.zero;
	[SerializeField]
	private bool _absOffset = true;
	
	[SerializeField]
	private Vector3 _mask = Vector3.one;

	private Vector3 startPos;
	private Vector3 endPos;

	public override void RecordStates(Transform target, bool dir)
	{
		startPos = target.position;
		// Example: start (0,0,0), offset (0,2,0) and an out play give end (0,-2,0); t 0.5 then
		// gives (0,-1,0).
		Vector3 off = (dir ? _offset : -_offset);
		if (_absOffset)
		{
			endPos = startPos + off;
		}
		else
		{
			endPos = target.TransformPoint(off);
		}
	}
	public override void ApplyState(Transform target, bool endState)
	{
		Vector3 p = target.position;
		Vector3 np = (endState ? endPos : startPos);
		target.position = MathUtility.CompLerp(p, np, _mask);
	}
	public override void DoUpdate(Transform target, float t, bool isIn)
	{
		// A curve with fewer than two keys is ignored and progress stays linear.
		if (_curve != null && _curve.length > 1)
		{
			t = _curve.Evaluate(t);
		}
		Vector3 newValue = Vector3.Lerp(startPos, endPos, t);
		target.position = MathUtility.CompLerp(target.position, newValue, _mask);
	}
}
