using UnityEngine;

public partial class HealthMeter
{
	/// <summary>
	/// Turns the two half-axes of a slot in the screen plane by the slot's rotation, given as the
	/// rotated unit axes (cos, sin) and (-sin, cos). Lengths are kept, so a tile keeps its size.
	/// </summary>
	private static void TransformAxes(Vector3 axisX, Vector3 axisY, Vector2 rotX, Vector2 rotY, out Vector3 outX, out Vector3 outY)
	{
		outX = Rotate(axisX, rotX, rotY);
		outY = Rotate(axisY, rotX, rotY);
	}

	private static Vector3 Rotate(Vector3 v, Vector2 rotX, Vector2 rotY)
	{
		Vector2 r = rotX * v.x + rotY * v.y;
		return new Vector3(r.x, r.y, v.z);
	}
}
