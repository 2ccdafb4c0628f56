using UnityEngine;

/// <summary>
/// Plane.
/// </summary>
public struct Plane
{
	/// <summary>
	/// xyz holds the normal and w holds -dot(N, P). For example, N=(0,1,0) and P=(0,2,0) give w=-2,
	/// and Dist((0,5,0)) is 3. This is a distance only for a unit normal.
	/// </summary>
	private Vector4 data;

	private Vector3 X, Y;

	/// <summary>
	/// Creates a new plane with the specified normal and point.
	/// </summary>
	public Plane(Vector3 N, Vector3 P)
	{
		float D = -Vector3.Dot(N, P); 
		data = new Vector4(N.x, N.y, N.z, D);
		SetupCoords(N, out X, out Y);
	}

	private static void SetupCoords(Vector3 N, out Vector3 X, out Vector3 Y)
	{
		const float R = 0.9f;

		// Picks a helper axis that is not nearly parallel to N, so both cross products stay well
		// defined.
		if (Mathf.Abs(Vector3.Dot(N, Vector3.right)) > R)
			X = Vector3.up;
		else
			X = Vector3.right;
		Y = Vector3.Cross(X, N).normalized;
		X = Vector3.Cross(Y, N).normalized;
	}

	/// <summary>
	/// Gets the dot product for a plane and a point, this gives really useful info like how close the 
	/// point is to the plane and on which side the point lies.
	/// </summary>
	private static float PlaneDotPos(Vector4 plane, Vector3 P)
	{
		return plane.x * P.x + plane.y * P.y + plane.z * P.z + plane.w;
	}

	/// <summary>
	/// Gets the dot product for a plane and a vector.
	/// </summary>
	private static float PlaneDotDir(Vector4 plane, Vector3 N)
	{
		return plane.x * N.x + plane.y * N.y + plane.z * N.z;
	}

	/// <summary>
	/// Finds the point of intersection between a plane and a line
	/// </summary>
	private static Vector3 PlaneIntersection(Ray ray, Vector4 plane)
	{
		// A ray parallel to the plane divides by zero here.
		float d = PlaneDotPos(plane, ray.origin) / PlaneDotDir(plane, ray.direction);
		return ray.origin - d * ray.direction;
	}

	public float Dist(Vector3 P)
	{
		return PlaneDotPos(data, P);
	}

	public Vector3 Intersection(Ray ray)
	{
		return PlaneIntersection(ray, data);
	}

	/// <summary>
	/// Lands exactly on the plane only when the normal is unit length.
	/// </summary>
	public Vector3 Project(Vector3 P)
	{
		float dist = -Dist(P);
		return P + new Vector3(data.x * dist, data.y * dist, data.z * dist);
	}

	/// <summary>
	/// The offset is ignored, so coordinates are taken in the parallel plane through the origin.
	/// Unproject does not add the offset back either.
	/// </summary>
	public Vector2 ProjectToCoords(Vector3 P)
	{
		return new Vector2(Vector3.Dot(X, P), Vector3.Dot(Y, P));
	}
	public Vector3 Unproject(Vector2 P)
	{
		return X * P.x + Y * P.y;
	}

	public Vector3 Normal	{
		get { return new Vector3(data.x, data.y, data.z); }
		set
		{
			data.x = value.x;
			data.y = value.y;
			data.z = value.z;
			// The offset is kept, so the plane no longer passes through the point it was built
			// from.
			SetupCoords(value, out X, out Y);
		}
	}
	public float Offset {
		get { return data.w; }
		set { data.w = value; }
	}
}
