/*
 * Moves the object's local position away from the position seen on the first update by a sum of
 * offsets, one per axis: curve value × dist × axis. Time loops at the longest curve's last key.
 * The update runs through IUpdatable.UpdateObject normally, or through Unity's Update when
 * _ignorePause is set, never both.
 */
using UnityEngine;

public class ObjectCurveMover : UpdateBehaviour, IUpdatable
{
	[System.Serializable]
	public class AxisData
	{
		public float dist;
		public AnimationCurve curve;
		public Vector3 axis = Vector3.up;
	};

	[SerializeField]
	private float _speed = 1f;
	[SerializeField]
	private AxisData[] _axes;

	private Vector3 basePos = Vector3.zero;
	[SerializeField]
	private bool _ignorePause;

	private float timer;
	private bool gotBase;

	void IUpdatable.UpdateObject()
	{
		if (!_ignorePause)
		{
			DoUpdate();
		}
	}

	private float GetMaxLength()
	{
		if (_axes.Length == 0)
		{
			return 0;
		}

		float max = CurveDuration(_axes[_axes.Length-1].curve);
		for (int i = _axes.Length-2; i >= 0; i--)
		{
			max = Mathf.Max(max, CurveDuration(_axes[i].curve));
		}
		return max;
	}

	/// <summary>
	/// Treats the time of the last key as the curve's length, and 0 for a curve with no keys.
	/// </summary>
	private static float CurveDuration(AnimationCurve curve)
	{
		return curve.length == 0 ? 0f : curve[curve.length-1].time;
	}
	private void DoUpdate()
	{
		if (!gotBase)
		{
			// The base is captured at the first update rather than in Awake, so placement done
			// before then is kept.
			basePos = transform.localPosition;
			gotBase = true;
		}
		Vector3 pos = basePos;

		// Wraps at the largest curve duration. With max 3, a timer of 2.9 plus 0.2 becomes 0.1.
		timer = Mathf.Repeat(timer + Time.deltaTime * _speed, GetMaxLength());
		for (int i = _axes.Length-1; i >= 0; i--)
		{
			AxisData axis = _axes[i];
			// Example: curve value 0.5, dist 2, axis up adds (0,1,0).
			pos += axis.curve.Evaluate(timer) * axis.dist * axis.axis;
		}
		transform.localPosition = pos;
	}
	private void Update()
	{
		if (_ignorePause)
		{
			DoUpdate();
		}
	}
}
