using UnityEngine;

/// <summary>
/// A sphere shape given by center P and radius R. It answers projection queries for separating-axis
/// tests, reports no face or edge directions, and gives closest and support points.
/// </summary>
public class BC_Sphere: BC_Shape {
	
	public Vector3 P;
	public float R;
	
	
	public BC_Sphere(Vector3 P, float R)
	{
		this.P = P;
		this.R = R;
	}
	
	public Vector3 Center {
		get { return P; }
		set { P = value; }
	}
	
	
	
	public Bounds Bounds {
		get { return new Bounds(P, Vector3.one * (R * 2)); }
	}
	
	public void FindInterval(Vector3 X, out float center, out float extents)
	{
		// The center is projected onto axis X; R equals the projected half-width only when X has
		// unit length.
		center = Vector3.Dot(X, P);
		extents = R;
	}
	
	public void FindSlab(Vector3 X, out float min, out float max)
	{
		float center = Vector3.Dot(X, P);
		min = center - R;
		max = center + R;
	}
	
	public int NumFaceDirs {
		get { return 0; }
	}
	
	public Vector3 GetFaceDir(int i)
	{
		return Vector3.zero;
	}
	
	public int NumEdgeDirs {
		get { return 0; }
	}
	
	public Vector3 GetEdgeDir(int i)
	{
		return Vector3.zero;
	}
	
	public Vector3 GetClosestPoint(Vector3 point)
	{
		// For a point exactly at P, Unity's normalized returns a zero vector, so P itself is
		// returned.
		Vector3 n = point - P;
		return P + n.normalized * R;
	}
	
	public int GetSupportVerts(Vector3 X, Vector3[] verts)
	{
		// Returns the single surface point farthest along -X; verts must hold at least one
		// element.
		verts[0] = P - X.normalized * R;
		return 1;
	}
	
	public void Update(Vector3 P, float r)
	{
		this.P = P;
		R = r;
	}

	// Draw functions
	public void DrawDebug(Vector3 offset)
	{
		BC_ColliderSphere.DrawSphere(this, offset);		// Not filled
	}
	
	public static BC_Sphere operator*(Matrix4x4 M, BC_Sphere X)
	{
		// Only the center is transformed; R is kept as it is, so any scale in M is not applied to
		// the radius.
		return new BC_Sphere(M.MultiplyPoint3x4(X.P), X.R);
	}
}
