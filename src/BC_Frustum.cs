using UnityEngine;

//
// NOTE: A BC_Frustum has 8 vertices, 5 face directions, and 6 unique edge directions.
// A frustum can be constructed by knowing the x, y, and z directions (which should be normalized),
//  the x, y, and z extents of the base of the shape, a scale factor (w) for the top face,
//  and the center position of the object.
//
public class BC_Frustum : BC_Shape
{
	public Vector3 P;			// Box center
	/// <summary>
	/// For example, extents (1, 1, 2, 0.5) put the base corners at ±1 in x and y at z = −2, and the
	/// top corners at ±0.5 at z = +2.
	/// </summary>
	public Vector4 extents;		// Box x, y, and z extants, w = scale of the top face

	public Vector3 Ax;			// Local x, y, and z coord axes (each axis are orthonormal)
	public Vector3 Ay;
	public Vector3 Az;

	public Vector3[] FaceDirs;	// All the possible face direction
	public Vector3[] EdgeDirs;	// All the possible edge direction

	public Bounds savedBounds;	// Necessary bounds for object size

	//
    // Calculates all the face and edge directions from the given extents. Pretty self explanatory.
    //
	public BC_Frustum(Vector3 P, Vector4 extents, Vector3 X, Vector3 Y, Vector3 Z)
	{
		this.P = P;

		this.extents = extents;

		Ax = X;
		Ay = Y;
		Az = Z;

        // The change in half-width from base to top, as a fraction of the base: −0.5 when the top
        // is half as wide.
        float dx = extents.w - 1;

		// A side runs from extents.x at z = −extents.z to extents.x·w at +extents.z, so its slope
		// along Z is dx·extents.x / (2·extents.z). Subtracting that much Z from X tilts the normal
		// onto the face, which requires extents.z to be nonzero. For extents.x = extents.z = 1 and
		// w = 0.5, uz = −0.25·Z and the normal leans toward +Z.
		Vector3 uz = (Az * (dx * (0.5f * extents.x / extents.z)));
		Vector3 vz = (Az * (dx * (0.5f * extents.y / extents.z)));

		// Only one Z entry is kept because the caps are parallel. The side pairs keep both signs,
		// since they are parallel only when w is 1.
		FaceDirs = new Vector3[]
			{
				Z,
				(X - uz).normalized,
				(-X - uz).normalized,
				(Y - vz).normalized,
				(-Y - vz).normalized
			};

		// Each slanted edge runs from a base corner to the top corner above it, (±x·dx, ±y·dx, 2z)
		// in local terms. With w = 1, all four reduce to Z.
		Vector3 uez = (2 * extents.z) * Az;
		Vector3 uex = Ax * extents.x * dx;
		Vector3 uey = Ay * extents.y * dx;

        EdgeDirs = new Vector3[]
			{
                X,
                Y,

				(uex + uey + uez).normalized,
				(-uex + uey + uez).normalized,
				(uex - uey + uez).normalized,
				(-uex - uey + uez).normalized
			};

		// Computed after every field is set and then cached, so Bounds reads it without
		// recomputing.
		savedBounds = CalcBounds();
	}

    // Static because we only need to calculate these once and don't need to waste garbage collection.
    private static readonly Vector4[] Verts = new Vector4[]
            {
                new Vector4(-1, -1, -1, 0), new Vector4(1, -1, -1, 0), new Vector4(1,  1, -1, 0), new Vector4(-1,  1, -1, 0),
                new Vector4(-1, -1,  1, 1), new Vector4(1, -1,  1, 1), new Vector4(1,  1,  1, 1), new Vector4(-1,  1,  1, 1)
            };

	//
    // Updates the size and shape of the frustum by recalculating all faces and edge directions, and re-storing them in memory.
    // No longer needs to be updated after they are finished... unless you want to change the shape, then use ResetShape() in the owner collider.
    //
	public void Update(Vector3 P, Vector4 extents, Vector3 X, Vector3 Y, Vector3 Z)
	{
		this.P = P;

		this.extents = extents;

		Ax = X;
		Ay = Y;
		Az = Z;

        float dx = extents.w - 1;

		Vector3 uz = (Az * (dx * (0.5f * extents.x / extents.z)));
		Vector3 vz = (Az * (dx * (0.5f * extents.y / extents.z)));

		FaceDirs[0] = Z;
		FaceDirs[1] = (X - uz).normalized;
		FaceDirs[2] = (-X - uz).normalized;
		FaceDirs[3] = (Y - vz).normalized;
		FaceDirs[4] = (-Y - vz).normalized;

        EdgeDirs[0] = X;
        EdgeDirs[1] = Y;

        Vector3 uez = (2 * extents.z) * Az;
        Vector3 uex = Ax * extents.x * dx;
        Vector3 uey = Ay * extents.y * dx;

        EdgeDirs[2] = (uex + uey + uez).normalized;
        EdgeDirs[3] = (-uex + uey + uez).normalized;
        EdgeDirs[4] = (uex - uey + uez).normalized;
        EdgeDirs[5] = (-uex - uey + uez).normalized;

		savedBounds = CalcBounds();
	}


    //
    // Get a world representation of a vertice on the frustum from its index (a more mathematical way of calculating the shape's transform)
    // Keep in mind: Frustums have 8 vertices, 0~3 on the base and 4~7 on the top face.
    //
    public int NumCorners { get { return 8; } }
    public Vector3 GetCorner(int i)
    {
        Vector4 v = Verts[i];
        // w = 0 gives scale 1 for the base ring, and w = 1 gives extents.w for the top ring.
        float dw = 1 - v.w + extents.w * v.w;
        return P + Ax * v.x * extents.x * dw + Ay * v.y * extents.y * dw + Az * v.z * extents.z;
    }


    //
    // Returns the center of the frustum
    //
	public Vector3 Center { get { return P; } set { Vector3 d = savedBounds.center - P; P = value; savedBounds.center = value + d; } }

    
    // 
    // Returns the center and half-size of the shape along the direction of the X vector.
    //
	public void FindInterval(Vector3 X, out float c, out float e)
	{
		float min, max;

		FindSlab(X, out min, out max);

		c = (min + max) * 0.5f;
		e = (max - min) * 0.5f;
	}


    //
    // Returns the minimum and maximum of the shape along the direction of the X vector.
    //
	public void FindSlab(Vector3 X, out float min, out float max)
	{
		// The shape is not symmetric through P, so all eight corners are projected.
		min = max = Vector3.Dot(X, GetCorner(0));

		for (int i = 1;
			i < 8 ;
			++i)
		{
			float c = Vector3.Dot(X, GetCorner(i));

			min = Mathf.Min(min, c);
			max = Mathf.Max(max, c);
		}
	}

	public int NumFaceDirs { get { return 5; } }
	public Vector3 GetFaceDir(int i) { return FaceDirs[i]; }

	public int NumEdgeDirs { get { return 6; } }
	public Vector3 GetEdgeDir(int i) { return EdgeDirs[i]; }

    //
    // Gets the support vertex of the shape for the direction X and stores it in the given vertex array.
    //
	public int GetSupportVerts(Vector3 X, Vector3[] verts)
	{
		// Keeps the corner with the smallest projection on X, and ties keep the lower index. One
		// vertex is always written.
		Vector3 v = GetCorner(0);

		float d = Vector3.Dot(X, v);


		for (int i = 1;
			i < 8 ;
			++i)
		{
			Vector3 w = GetCorner(i);

			float dn = Vector3.Dot(w, X);

			if (dn < d)
			{
				v = w;
				d = dn;
			}
		}

		verts[0] = v;

		return 1;
	}

	public Vector3 GetClosestPoint(Vector3 point)
	{
		Vector3 vpos = point - P;

		Vector3 result = P;

		// Clamp the point along the Z axis
		float oc = Mathf.Clamp(Vector3.Dot(vpos, Az), -extents.z, extents.z);

		result += Az * oc;

        // Maps the clamped height from [−extents.z, extents.z] to [0, 1]; dw then blends from 1 at
        // the base to extents.w at the top. With extents.z = 2, height 0 and w = 0.5, oc = 0.5 and
        // dw = 0.75.
        oc = 0.5f * (oc + extents.z) / extents.z;

        float dw = 1 - oc + oc * extents.w;

        // Clamp the point along the X and Y axes
        result += Ax * Mathf.Clamp(Vector3.Dot(vpos, Ax),-extents.x * dw, extents.x * dw);
		result += Ay * Mathf.Clamp(Vector3.Dot(vpos, Ay),-extents.y * dw, extents.y * dw);

		return result;
	}

    //
    // Returns a new bounds for the shape by finding the min and max vertices
    //
	public Bounds CalcBounds()
	{
        Vector3 min, max;
        Vector4 v = Verts[0];
        // Same corner formula as GetCorner.
        float dw = 1 - v.w + extents.w * v.w;
        min = max = P + Ax * v.x * extents.x * dw + Ay * v.y * extents.y * dw + Az * v.z * extents.z;

		for (int i = 1;
			i < 8 ;
			++i)
		{
			Vector4 b = Verts[i];
            float dw2 = 1 - b.w + extents.w * b.w;
            Vector3 w = P + Ax * b.x * extents.x * dw2 + Ay * b.y * extents.y * dw2 + Az * b.z * extents.z;

			min = Vector3.Min(min, w);
			max = Vector3.Max(max, w);
		}

		// Centered between the extremes, which can differ from P when the top and base differ in
		// size.
		return new Bounds((max + min) * 0.5f, max - min);

	}


    //
    // Returns a saved version of the bounds that is recalculated when the shape is updated
    // Because of this, we cache the bounds and don't need to calculate them every time (which is very expensive).
    //
	public Bounds Bounds { get { return savedBounds; } }


    //
    // Draws the frustum to the screen
    //
    public void DrawDebug(Vector3 offset)
    {
        BC_ColliderFrustum.DrawFrustum(this, offset);
    }
}
