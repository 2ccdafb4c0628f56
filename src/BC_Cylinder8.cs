using UnityEngine;

//
// NOTE: A BC_Cylinder8 is a cylinder that has an 8-sided polygonal cross-section
//  (see the BC_CylinderN class for an N-sided version)
// The class is constructed using a center, extents (x = radius, y = half height),
//  and three orthonormal vectors.
//   + The Y vector is the cylinder axis.
//   + The X and Z vectors span the plane of the cross-section.
// The 8-sided cross-section is represented by the 16 vertices listed below, and the
//  corresponding vertices in the shape are calculated from the center P, scaling the
//  cross-section by extents.x along X,Z and the height by extents.y along Y.
// The shape has only 5 axes: X, Z, Y and the two diagonals of X and Z, because opposite
//  directions would be duplicates (i.e. - Given the axis (1, 0, 0), (-1, 0, 0) would also
//  be an axis but would be redundant).
//
public class BC_Cylinder8 : BC_Shape
{
    //
    // Represents a cylinder, with a circular cross-section whitch has an inscribed 8-sided polygon.
    //  Defined by a center, an axis, a radius, and a height.
    //
    public Vector3 P;			// Cylinder center
    public Vector2 extents;		// x = axis radius, y = half height
    public Vector3[] Axes;		// The cylinder axes

    //
    // Constructor call that constructs a cylinder with a given center, extents x (circle radius), extents y (half-height), and directions X, Y, Z.
    // Assumes orthonormal vectors.
    //
    public BC_Cylinder8(Vector3 P, Vector2 extents, Vector3 X, Vector3 Y, Vector3 Z)
    {
        this.P = P;

        this.extents = extents;

        // Use the two cross-section directions, the cylinder axis, and the two diagonals of the cross-section.
        Axes = new Vector3[] { X, Z, Y, (X + Z).normalized, (X - Z).normalized };
    }


    /// <summary>
    /// VQ = √2 − 1 ≈ 0.414 puts the octagon's flat sides at distance 1 from the center and makes
    /// all eight sides equal at 2·VQ ≈ 0.828. So extents.x is the distance to the flat sides, and
    /// the corners reach about 1.082 · extents.x.
    /// </summary>
    private static float VQ = Mathf.Sqrt(2f) - 1f;

    /// <summary>
    /// x and y are cross-section coordinates along X and Z, and z is −1 for the bottom ring and +1
    /// for the top. Each ring runs in order around the octagon, and corner i+8 sits directly above
    /// corner i.
    /// </summary>
    private static readonly Vector3[] Verts = new Vector3[]
        {
                new Vector3( VQ,  1, - 1), new Vector3( 1,  VQ, - 1), new Vector3( 1, - VQ, - 1), new Vector3( VQ, - 1, - 1),
                new Vector3(-VQ, - 1, - 1), new Vector3(-1, - VQ, - 1), new Vector3(-1,  VQ, - 1), new Vector3(-VQ,  1, - 1),
                new Vector3( VQ,  1,   1), new Vector3( 1,  VQ,   1), new Vector3( 1, - VQ,   1), new Vector3( VQ, - 1,   1),
                new Vector3(-VQ, - 1,   1), new Vector3(-1, - VQ,   1), new Vector3(-1,  VQ,   1), new Vector3(-VQ,  1,   1)
        };
    

    //
    // Updates the current cylinder shape to reflect the cylinders's data.
    //
    public void Update(Vector3 P, Vector2 extents, Vector3 X, Vector3 Y, Vector3 Z)
    {
        this.P = P;

        this.extents = extents;

        // Writes into the existing array, so an update allocates nothing and Axes keeps its five
        // entries.
        Axes[0] = X;
        Axes[1] = Z;
        Axes[2] = Y;
        // X + Z has length √2 for orthonormal inputs, so both diagonals are normalized.
        Axes[3] = (X + Z).normalized;
        Axes[4] = (X - Z).normalized;
    }


    // 0~7 is the bottom face, 8~15 is the top face
    public int NumCorners { get { return 16; } }
    public Vector3 GetCorner(int i)
    {
            Vector3 v = Verts[i];

        // Verts' y component drives Axes[1] (Z), not the cylinder axis. The z component, times the
        // half height, drives Axes[2] (Y).
        return P + extents.x * (Axes[0] * v.x + Axes[1] * v.y) + Axes[2] * v.z * extents.y;
    }
    public Vector3 GetSlabCorner(int i)
    {
            Vector3 v = Verts[i];

        // Offset of a corner within the cross-section only, without the center or the height, so
        // the ring can be projected on its own.
        return extents.x * (Axes[0] * v.x + Axes[1] * v.y);
    }

    public Vector3 Center { get { return P; } set { P = value; } }

    public void FindInterval(Vector3 X, out float c, out float e)
    {
        c = Vector3.Dot(X, P);

        // Corners 4~7 are the negatives of corners 0~3, so their absolute projections repeat and
        // only four need testing.
        float f0 = Mathf.Abs(Vector3.Dot(GetSlabCorner(0), X));
        float f1 = Mathf.Abs(Vector3.Dot(GetSlabCorner(1), X));
        float f2 = Mathf.Abs(Vector3.Dot(GetSlabCorner(2), X));
        float f3 = Mathf.Abs(Vector3.Dot(GetSlabCorner(3), X));

        float f4 = Mathf.Abs(Vector3.Dot(Axes[2], X)) * extents.y;

        // The half-length is the ring's reach plus the axial reach. For X equal to Axes[0], the
        // ring gives extents.x (from corner 1) and the axis adds 0, so e = extents.x.
        e = f4 + BC_Utils.Math.Max(f0, f1, f2, f3);
    }
    public void FindSlab(Vector3 X, out float min, out float max)
    {
        float c = 1f;
        float e = 1f;

        FindInterval(X, out c, out e);

        min = c - e;
        max = c + e;
    }


    /// <summary>
    /// Y is the cap normal, and X, Z and the diagonals are the side normals. The edge directions
    /// are the same set: each octagon side runs along another side's normal, and the vertical edges
    /// run along Y.
    /// </summary>
    public int NumFaceDirs { get { return 5; } }
    public Vector3 GetFaceDir(int i) { return Axes[i]; }

    public int NumEdgeDirs { get { return 5; } }
    public Vector3 GetEdgeDir(int i) { return Axes[i]; }

    /// <summary>
    /// Keeps the corner with the smallest projection on X, and ties keep the lower index. verts
    /// needs room for one entry, and the count returned is always 1.
    /// </summary>
    public int GetSupportVerts(Vector3 X, Vector3[] verts)
    {
        Vector3 v = GetCorner(0);

        float d = Vector3.Dot(X, v);


        for (int i = 1;
            i < Verts.Length ;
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

    /// <summary>
    /// Zero counts as positive. The result is used as one bit of the region code.
    /// </summary>
    private static int SignBool(float x) { return (x < 0) ? 0 : 1; } // only used for Code Optimization :)
    
    /** Returns closest point on cylinder to point.
     */
    public Vector3 GetClosestPoint(Vector3 point)
    {
        // Clamp the point along the cylinder axis
        Vector3 Delta = point - P;
        // The axial part is clamped to the half height.
        Vector3 result = Axes[2] * Mathf.Clamp(Vector3.Dot(Delta, Axes[2]), -extents.y, extents.y);

        // Half the length of one octagon side at this size.
        float Q = VQ * extents.x;

        float q0 = Vector3.Dot(Axes[3] + Axes[1], Delta);
        float q1 = Vector3.Dot(Axes[4] - Axes[1], Delta);
        float q2 = Vector3.Dot(Axes[4] + Axes[0], Delta);
        float q3 = Vector3.Dot(Axes[0] + Axes[3], Delta);

        // Code Optimization
        switch (SignBool(q0) +
              (SignBool(q1) << 1) +
              (SignBool(q2) << 2) +
              (SignBool(q3) << 3))
        {
            // The four sign bits form a region code, and opposite regions pair up as codes summing
            // to 15, because negating Delta flips every bit. Each pair clamps in the frame of one
            // pair of parallel faces: the normal coordinate to ±extents.x and the coordinate along
            // the face to ±Q.
            case (6):
            case (9):
                {
                    //region 6 or 9
                    float df0 = Vector3.Dot(Delta, Axes[0]);
                    float df1 = Vector3.Dot(Delta, Axes[1]);

                    result += Axes[1] * Mathf.Clamp(df1, -extents.x, extents.x) + Axes[0] * Mathf.Clamp(df0, -Q, Q);
                    break;
                }
            case (0):
            case (15):
                {
                    //region 0 or 15
                    float df0 = Vector3.Dot(Delta, Axes[0]);
                    float df1 = Vector3.Dot(Delta, Axes[1]);

                    result += Axes[0] * Mathf.Clamp(df0, -extents.x, extents.x) + Axes[1] * Mathf.Clamp(df1, -Q, Q);
                    break;
                }
            case (2):
            case (13):
                {
                    //region 2 or 13
                    float df0 = Vector3.Dot(Delta, Axes[3]);
                    float df1 = Vector3.Dot(Delta, Axes[4]);

                    result += Axes[3] * Mathf.Clamp(df0, -extents.x, extents.x) + Axes[4] * Mathf.Clamp(df1, -Q, Q);
                    break;
                }
            case (1):
            case (14):
                {
                    //region 1 or 14
                    float df0 = Vector3.Dot(Delta, Axes[3]);
                    float df1 = Vector3.Dot(Delta, Axes[4]);

                    result += Axes[4] * Mathf.Clamp(df1, -extents.x, extents.x) + Axes[3] * Mathf.Clamp(df0, -Q, Q);
                    break;
                }
        }
        return P + result;
    }

    //
    // Returns an axis-aligned bounding box (AABB) for the cylinder.
    //
    public Bounds Bounds
    {
        get
        {
            Vector3 min = new Vector3();
            Vector3 max = new Vector3();

            FindSlab(Vector3.right, out min.x, out max.x);
            FindSlab(Vector3.up, out min.y, out max.y);
            FindSlab(Vector3.forward, out min.z, out max.z);

            // The shape is symmetric about P, so the box is centered there.
            return new Bounds(P, max - min);
        }
    }

    public void DrawDebug(Vector3 offset)
    {
            BC_ColliderCylinder8.DrawCylinder(this, offset);
    }
}
