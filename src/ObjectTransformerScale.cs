/*
 * Scales local scale between the value recorded at start and that value transformed by _scale for
 * the direction. The in-between values follow linear interpolation, optionally shaped by _curve
 * when it has at least two keys.
 */
using UnityEngine;

public class ObjectTransformerScale : ObjectTransformerBase
{
	[SerializeField]
	private AnimationCurve _curve;
	[SerializeField]
	private Vector3 _scale = Vector3.one;

	private Vector3 startScale;
	private Vector3 endScale;

	public override void RecordStates(Transform target, bool dir)
	{
		Vector3 cur = target.localScale;
		startScale = cur;
		// An out play divides by the scale that an in play multiplies by.
		endScale = dir ? MathUtility.CompMul(cur, _scale) : BC_Utils.Math.CompDiv(cur, _scale);
	}

	public override void ApplyState(Transform target, bool endState)
	{
		target.localScale = (endState ? endScale : startScale);
	}

	public override void DoUpdate(Transform target, float t, bool isIn)
	{
		if (_curve != null && _curve.length > 1)
		{
			t = _curve.Evaluate(t);
		}
		// Example: start (1,1,1), end (2,2,2), t 0.25 gives (1.25,1.25,1.25). Curve values above 1
		// overshoot the end.
		target.localScale = startScale + (endScale - startScale) * t;
	}
}
