using UnityEngine;

// hit info for ray-traces
public struct BC_TraceHitData
{
	public Vector3 point;
	public Vector3 normal;
	public float t;

	public BC_TraceHitData(Vector3 P, Vector3 N, float t)
	{
		this.point = P;
		this.normal = N;
		this.t = t;
	}

	/// <summary>
	/// The point takes translation. The normal is transformed as a direction and renormalized
	/// because scale changes its length; t is kept as is.
	/// </summary>
	public static BC_TraceHitData operator*(Matrix4x4 M, BC_TraceHitData hit)
	{
		Vector3 point = M.MultiplyPoint3x4(hit.point);
		Vector3 normal = M.MultiplyVector(hit.normal).normalized;
		return new BC_TraceHitData(point, normal, hit.t);
	}
}

// very generic intersections
public static class BC_Intersections
{
	// axes for AABB
	private static readonly Vector3[] Axes =
	{
		Vector3.right,
		Vector3.up,
		Vector3.forward
	};

	// swap
	private static void Swap<T>(ref T a, ref T b)
	{
		T tmp = a;
		a = b;
		b = tmp;
	}

	#region Misc objects
    // aabb -> aabb
	public static bool AABB_AABB(BC_AABB A, BC_AABB B)
	{
		// separation axis theorem: 
		// if not intersect in any dimension, then no overlap
		Vector3 T = B.P - A.P;

		Vector3 extA = A.extents;
		Vector3 extB = B.extents;
		Vector3 ext = extA + extB;

		// Comparisons are strict, so touching boxes overlap: centres 2 apart with extents 1 and 1
		// intersect.
		for (int i = 0; i < 3; ++i)
		{
			// separating axis + faster optimization for aabbs
			if ((T[i] < -ext[i]) ||
				(T[i] > ext[i]))
			{
				return false;
			}
		}
		return true;
	}

	// normalized-axis
	public static bool IntersectThruAxis(Vector3 X, float x2, BC_Shape A, BC_Shape B,
	                                     ref bool useMTD, ref Vector3 MTD)
	{
		// X need not be unit length; x2 must be its squared length. Dividing by x2 turns a depth
		// measured along X into a world-space offset: for X of length 2, a projected depth of 4
		// gives m of length 2 * 4 / 4 = 2.
		float aMin, aMax;
		float bMin, bMax;
		
		A.FindInterval(X, out aMin, out aMax);
		B.FindSlab(X, out bMin, out bMax);
		// B's slab is widened by aMax on both sides before aMin is compared against it.
		bMin -= aMax;
		bMax += aMax;
		
		// optimized calculation
		float d0 = bMin - aMin;	// d > 0 if the intervals are disjoint
		float d1 = bMax - aMin;	// d < 0 if the intervals are disjoint
		
		bool disjoint = (d0 > 0.0f) || (d1 > 0.0f);
		
		// found disjoint axis
		useMTD &= disjoint;
		if (useMTD)
		{
			// computed the signed penetration depth
			Vector3 m = X;
			// The smaller of the two depths gives the shorter push.
			if (Mathf.Abs(d0) < Mathf.Abs(d1))
			{
				m *= (-d0 / x2);
			}
			else
			{
				m *= (-d1 / x2);
			}
			
			// Keeps the shortest offset over all axes; callers seed MTD large so the first
			// candidate wins.
			if (m.sqrMagnitude < MTD.sqrMagnitude)
			{
				MTD = m;
			}
		}
		
		return (aMin > bMin) && (aMin < bMax);	
	}

	// special case: sphere (so we can skip great potion of SAT test)
	public static bool SphereIntersect(BC_Sphere A, BC_Shape B, ref bool useMTD, ref Vector3 MTD)
	{
		Vector3 N = A.P;
		// The axis runs from the sphere centre to B's closest point, so one axis test replaces the
		// full face and edge set.
		Vector3 C = (B.GetClosestPoint(N) - A.P).normalized;

		return IntersectThruAxis(C, 1.0f, A, B, ref useMTD, ref MTD);
	}
	
	// sphere-sphere (MTD out)
	public static bool SphereSphereIntersect(Vector3 P0, Vector3 P1, float r0, float r1, 
	                                         ref bool useMTD, ref Vector3 MTD)
	{
		Vector3 diff = P1 - P0;
		float dist = r0 + r1;

		if (diff.sqrMagnitude < dist * dist)
		{
			float diffMag = diff.magnitude;
			// Example: centres (0,0,0) and (3,0,0), radii 2 and 2: dist 4, length 3, MTD = (3,0,0)
			// * (3 - 4) / 3 = (-1,0,0). Exactly touching returns false.
			// Coincident centres have no direction between them, so the first axis is used.
			MTD = diffMag > 0.0f ? diff * (diffMag - dist) / diffMag : Axes[0] * -dist;
			return true;
		}
		return false;
	}

    // int
    private static int CondToInt(bool b)
    {
        return b ? 1 : 0;
    }
	
	// generic SAT Intersection
	public static bool GenericSATIntersect(BC_Shape A, BC_Shape B, out Vector3 MTD)
	{
		bool useMTD = true;
		// Seeded at 1e10 per axis so any real axis offset replaces it.
		Vector3 computedMTD = new Vector3(1e10f, 1e10f, 1e10f);

		// check for special objects first (sphere - AABB)
		int aDirs = A.NumEdgeDirs;
		int bDirs = B.NumEdgeDirs;

		// Only an edgeless shape is taken as a sphere, so bit 2 implies bit 0 and bit 3 implies
		// bit 1.
		BC_Sphere aSph = aDirs == 0 ? (A as BC_Sphere) : null;
		BC_Sphere bSph = bDirs == 0 ? (B as BC_Sphere) : null;

		// tag
        int tag = CondToInt(aDirs == 0) * (1 << 0) | 
                  CondToInt(bDirs == 0) * (1 << 1) |
                  CondToInt(aSph != null) * (1 << 2) | 
                  CondToInt(bSph != null) * (1 << 3);

		// Bit 0: A has no edges; bit 1: B has none; bit 2: A is a sphere; bit 3: B is a sphere.
		// Tags 1 and 2, one edgeless non-sphere against an edged shape, take the generic path.
		switch (tag)
		{
            case 3: // both without edges, neither a sphere -> total miss
	            MTD = Vector3.zero;
	            return false;
            
            case 5: // a - sphere, b - no-sphere
                // sphere + shape -> faster algorithm

					if (SphereIntersect(aSph, B, ref useMTD, ref computedMTD))
					{
						MTD = computedMTD;
						return true;
					}
					break;

            case 7: // sphere, shape without edges
                // sphere + center point -> even faster algorithm
					if (SphereSphereIntersect(aSph.P, B.Center, aSph.R, 0.0f, ref useMTD, ref computedMTD))
					{
						MTD = computedMTD;
						return true;
					}
					break;
            
            case 10: // a - nosphere, b - sphere
                // the same but with negative MTD's
					if (SphereIntersect(bSph, A, ref useMTD, ref computedMTD))
					{
						// SphereIntersect takes the sphere as its first shape, so the offset is
						// negated to match the cases with A first.
						MTD = -computedMTD;
						return true;
					}
					break;
            
            case 11: // shape without edges, sphere
					if (SphereSphereIntersect(A.Center, bSph.P, 0.0f, bSph.R, ref useMTD, ref computedMTD))
					{
						MTD = computedMTD;
						return true;
					}
					break;
            
            case 15: // sphere, sphere
					if (SphereSphereIntersect(aSph.P, bSph.P, aSph.R, bSph.R, ref useMTD, ref computedMTD))
					{
						MTD = computedMTD;
						return true;
					}
					break;

            // Any axis without overlap separates the shapes and ends the test early with a zero
            // MTD.
            default: // generic
					// iterate over all faces
					for (int i = A.NumFaceDirs - 1; i >= 0; --i)
					{
						Vector3 N = A.GetFaceDir(i);
						if (!IntersectThruAxis(N, N.sqrMagnitude, A, B, ref useMTD, ref computedMTD))
						{
							MTD = Vector3.zero;
							return false;
						}
					}
					
					// second of faces
					for (int i = B.NumFaceDirs - 1; i >= 0; --i)
					{
						Vector3 N = B.GetFaceDir(i);
						if (!IntersectThruAxis(N, N.sqrMagnitude, A, B, ref useMTD, ref computedMTD))
						{
							MTD = Vector3.zero;
							return false;
						}
					}
					
					// check edge/edge separation
					for (int i = aDirs - 1; i >= 0; --i)
					{
						Vector3 Ea = A.GetEdgeDir(i);
						for (int j = bDirs - 1; j >= 0; --j)
						{
							Vector3 Eb = B.GetEdgeDir(j);
							
							// axis = cross product
							Vector3 X = Vector3.Cross(Ea, Eb);
							float x2 = X.sqrMagnitude;
							
							// Near-parallel edges give an almost zero cross product, which is no
							// usable axis.
							if (x2 < 1e-6f)
								continue;
							
							if (!IntersectThruAxis(X, x2, A, B, ref useMTD, ref computedMTD))
							{
								MTD = Vector3.zero;
								return false;
							}
						}
					}
					
					// boxes intersect
					MTD = computedMTD;
					return true;
        }

		// special case OR default aka not specified
		MTD = Vector3.zero;
		return false;
	}

    // line segment -> aabb: the first point where the segment from P0 to P1 enters the box, with t
    // the fraction along the segment and the normal of the face it enters through. A segment that
    // starts inside the box hits at P0 with t = 0 and a zero normal.
    public static bool Line_AABB(Vector3 P0, Vector3 P1, BC_AABB box, out BC_TraceHitData hit)
    {
        Vector3 D = P1 - P0;
        Vector3 boxMin = box.P - box.extents;
        Vector3 boxMax = box.P + box.extents;
        float tenter = 0.0f;
        float texit = 1.0f;
        Vector3 N = Vector3.zero;

        for (int i = 0; i < 3; ++i)
        {
            if (Mathf.Abs(D[i]) < 1e-7f)
            {
                // parallel to this slab: misses unless it runs inside it
                if (P0[i] < boxMin[i] || P0[i] > boxMax[i])
                {
                    hit = new BC_TraceHitData();
                    return false;
                }
                continue;
            }

            float t0 = (boxMin[i] - P0[i]) / D[i];
            float t1 = (boxMax[i] - P0[i]) / D[i];
            // entering through the min face means the face looks along -axis
            float side = -1.0f;
            if (t0 > t1)
            {
                Swap(ref t0, ref t1);
                side = 1.0f;
            }

            if (t0 > tenter)
            {
                tenter = t0;
                N = Axes[i] * side;
            }
            texit = Mathf.Min(texit, t1);

            if (tenter > texit)
            {
                hit = new BC_TraceHitData();
                return false;
            }
        }

        hit = new BC_TraceHitData(P0 + D * tenter, N, tenter);
        return true;
    }

    public static bool Sphere_Sphere(BC_Sphere A, BC_Sphere B)
    {
        Vector3 diff = B.P - A.P;
        float sTot = B.R + A.R;
        // Touching spheres count as intersecting here, unlike SphereSphereIntersect.
        return diff.sqrMagnitude <= sTot * sTot;
    }

    public static bool Sphere_AABB(BC_Sphere A, BC_AABB B)
    {
        Vector3 dist = A.P - B.P;
        float dist2 = 0.0f;

        // Only axes where the centre lies outside the box add to the squared distance. Extents
        // (1,1,1) at the origin and centre (3,0,0) give 2 * 2 = 4, so radius 2 just touches and
        // returns true.
        for (int i = 0; i < 3; ++i)
        {
            if (dist[i] < -B.extents[i])
            {
                float del = (dist[i] + B.extents[i]);
                dist2 += del * del;
            }
            else if (dist[i] > B.extents[i])
            {
                float del = (dist[i] - B.extents[i]);
                dist2 += del * del;
            }
        }

        return dist2 <= A.R * A.R;
    }

    public static bool OBB_OBB(BC_OBB A, BC_OBB B)
    {
        Vector3 C = B.P - A.P;
        // Centre offset expressed in A's frame.
        Vector3 VC = new Vector3(Vector3.Dot(C, A.Axes[0]),
                                 Vector3.Dot(C, A.Axes[1]),
                                 Vector3.Dot(C, A.Axes[2]));
        Matrix4x4 M = new Matrix4x4();

        // compute dot product matrix -> B axes on A axes
        // intuition: dot product = cos(angle) -> on extents will cause the complex computation
        for (int i = 0; i < 3; ++i)
        {
            for (int j = 0; j < 3; ++j)
            {
                // M[i, j] is the cosine between A axis i and B axis j.
                M[i, j] = Vector3.Dot(A.Axes[i], B.Axes[j]);
            }
        }

        // A on B 
        for (int i = 0; i < 3; ++i)
        {
            // distance of A[i]
            float dist = A.extents[i];
            float absC = B.extents.x * Mathf.Abs(M[i, 0]) + 
                         B.extents.y * Mathf.Abs(M[i, 1]) +
                         B.extents.z * Mathf.Abs(M[i, 2]);

            float dcur = Mathf.Abs(VC[i]);
            // A gap equal to the summed radii is not separating, so touching boxes overlap.
            if (dcur > dist + absC)
            {                
                return false;
            }
        }

        // B on A 
        for (int i = 0; i < 3; ++i)
        {
            float dist = A.extents.x * Mathf.Abs(M[0, i]) +
                         A.extents.y * Mathf.Abs(M[1, i]) +
                         A.extents.z * Mathf.Abs(M[2, i]);

            float absC = B.extents[i];

            // The offset projected onto B axis i, rebuilt from A's frame through M.
            float dcur = Mathf.Abs(VC.x * M[0, i] + VC.y * M[1, i] + VC.z * M[2, i]);
            
            if (dcur > dist + absC)
            {
                return false;
            }
        }
        // SAT @ class M[i, j]
        {
            // The nine blocks from here test the cross axes A[i] x B[j] in the order A0xB0, A0xB1,
            // A0xB2, A1xB0 through A2xB2.
            float dist = A.extents[1] * Mathf.Abs(M[2, 0]) + A.extents[2] * Mathf.Abs(M[1, 0]);
            float absC = B.extents[1] * Mathf.Abs(M[0, 2]) + B.extents[2] * Mathf.Abs(M[0, 1]);
            float dcur = Mathf.Abs(VC[2] * M[1, 0] - VC[1] * M[2, 0]);

            if (dcur > dist + absC)
            {
                return false;
            }
        }

        {
            float dist = A.extents[1] * Mathf.Abs(M[2, 1]) + A.extents[2] * Mathf.Abs(M[1, 1]);
            float absC = B.extents[0] * Mathf.Abs(M[0, 2]) + B.extents[2] * Mathf.Abs(M[0, 0]);
            float dcur = Mathf.Abs(VC[2] * M[1, 1] - VC[1] * M[2, 1]);

            if (dcur > dist + absC)
            {
                return false;
            }
        }

        {
            float dist = A.extents[1] * Mathf.Abs(M[2, 2]) + A.extents[2] * Mathf.Abs(M[1, 2]);
            float absC = B.extents[0] * Mathf.Abs(M[0, 1]) + B.extents[1] * Mathf.Abs(M[0, 0]);
            float dcur = Mathf.Abs(VC[2] * M[1, 2] - VC[1] * M[2, 2]);

            if (dcur > dist + absC)
            {
                return false;
            }
        }

        {
            float dist = A.extents[0] * Mathf.Abs(M[2, 0]) + A.extents[2] * Mathf.Abs(M[0, 0]);
            float absC = B.extents[1] * Mathf.Abs(M[1, 2]) + B.extents[2] * Mathf.Abs(M[1, 1]);
            float dcur = Mathf.Abs(VC[0] * M[2, 0] - VC[2] * M[0, 0]);

            if (dcur > dist + absC)
            {
                return false;
            }
        }

        {
            float dist = A.extents[0] * Mathf.Abs(M[2, 1]) + A.extents[2] * Mathf.Abs(M[0, 1]);
            float absC = B.extents[0] * Mathf.Abs(M[1, 2]) + B.extents[2] * Mathf.Abs(M[1, 0]);
            float dcur = Mathf.Abs(VC[0] * M[2, 1] - VC[2] * M[0, 1]);

            if (dcur > dist + absC)
            {
                return false;
            }
        }

        {
            float dist = A.extents[0] * Mathf.Abs(M[2, 2]) + A.extents[2] * Mathf.Abs(M[0, 2]);
            float absC = B.extents[0] * Mathf.Abs(M[1, 1]) + B.extents[1] * Mathf.Abs(M[1, 0]);
            float dcur = Mathf.Abs(VC[0] * M[2, 2] - VC[2] * M[0, 2]);

            if (dcur > dist + absC)
            {
                return false;
            }
        }

        {
            float dist = A.extents[0] * Mathf.Abs(M[1, 0]) + A.extents[1] * Mathf.Abs(M[0, 0]);
            float absC = B.extents[1] * Mathf.Abs(M[2, 2]) + B.extents[2] * Mathf.Abs(M[2, 1]);
            float dcur = Mathf.Abs(VC[1] * M[0, 0] - VC[0] * M[1, 0]);

            if (dcur > dist + absC)
            {
                return false;
            }
        }

        {
            float dist = A.extents[0] * Mathf.Abs(M[1, 1]) + A.extents[1] * Mathf.Abs(M[0, 1]);
            float absC = B.extents[0] * Mathf.Abs(M[2, 2]) + B.extents[2] * Mathf.Abs(M[2, 0]);
            float dcur = Mathf.Abs(VC[1] * M[0, 1] - VC[0] * M[1, 1]);

            if (dcur > dist + absC)
            {
                return false;
            }
        }

        {
            float dist = A.extents[0] * Mathf.Abs(M[1, 2]) + A.extents[1] * Mathf.Abs(M[0, 2]);
            float absC = B.extents[0] * Mathf.Abs(M[2, 1]) + B.extents[1] * Mathf.Abs(M[2, 0]);
            float dcur = Mathf.Abs(VC[1] * M[0, 2] - VC[0] * M[1, 2]);

            if (dcur > dist + absC)
            {
                return false;
            }
        }


        return true;
    }
    #endregion
}
