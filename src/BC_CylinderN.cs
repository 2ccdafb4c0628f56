using UnityEngine;
using System.Collections.Generic;


//
// This class does the same thing as BC_Cylinder8, but allows for a polygonal cross-section
//  with any even number of sides. Increasing the amount of sides will create a more
//  cylinder-like shape. This is not alot different code-wise from BC_Cylinder8, except
//  instead of listing all of the vertices manually, we have to create them through a
//  mathematical algorithm.
// CAVEAT EMPTOR: This class can only work with an even number of vertices, so BC_CylinderN
//  will automatically round-up the numbers of vertices to the next highest even number if the
//  vertices are not even in the constructor method.
// NOTE: N is at least 4.
// NOTE: N=4 represents a square.
// NOTE: N=6 represents a hexagon.
// NOTE: N=8 represents an octagon.
//
public class BC_CylinderN : BC_Shape
{
    //
    // Represents a cylinder, with a circular cross-section whitch has an inscribed N-sided polygon.
    //  Defined by a center, an axis, a radius, and a height.
    //
    private Vector3[] Verts;              // Vertices of N-polygon
    private Vector3[] Edges;

    public Vector3[] Axes;            // Face normals of N-polygon

    public Vector3 P;           // Cylinder center
    public Vector2 extents;              // x = axis radius, y = half height

    private Vector3 X, Y, Z;

    private float sideLength;       // Half the length of a side
    private float apothem;          // Distance from the center to a side

    private Vector3[] baseAxes;
    private Vector3[] baseEdges;

    //
    // Constructor call that constructs a cylinder with a given center, extents x (circle radius), extents y (half-height), and directions X, Y, Z.
    // Assumes orthonormal vectors.
    //
    public BC_CylinderN(int N, Vector3 P, Vector2 extents, Vector3 X, Vector3 Y, Vector3 Z)
    {
        // N is raised to at least 4, and odd values are rounded up, so 1 becomes 4 and 5 becomes
        // 6.
        N = Mathf.Max(4, N);
        if ((N & 1) != 0) N++; // If N is not even, make it so.

        this.P = P;

        this.extents = extents;

        this.X = X;
        this.Y = Y;
        this.Z = Z;

        // The base arrays are shared through the static caches by every shape with this N.
        // CopyAxes writes world directions into this shape's own arrays, so the cached arrays are
        // only read.
        baseAxes = GetBaseAxes(N);
        Axes = CopyAxes(null, baseAxes, X, Y, Z);

        baseEdges = GetBaseEdges(N);
        Edges = CopyAxes(null, baseEdges, X, Y, Z);

        Verts = GetVerts(N);

        // π/N is half the angle a side spans from the center. Here extents.x is the distance to
        // the corners, so the half side is r·sin(π/N) and the apothem is r·cos(π/N). For N = 8 and
        // r = 1 these are 0.383 and 0.924.
        float vertexAngle = Mathf.PI / N;
        sideLength = Mathf.Sin(vertexAngle) * extents.x;
        apothem = sideLength / Mathf.Tan(vertexAngle);
    }


    /// <summary>
    /// Filled on first use of each N and never cleared.
    /// </summary>
    private static Dictionary<int, Vector3[]> savedVerts = new Dictionary<int, Vector3[]>();
    private static Dictionary<int, Vector3[]> savedAxes  = new Dictionary<int, Vector3[]>();
    private static Dictionary<int, Vector3[]> savedEdges = new Dictionary<int, Vector3[]>();

    /// <summary>
    /// N points on the unit circle, starting at angle 0. The bottom ring (z = −1) fills 0~N−1 and
    /// the top ring fills N~2N−1 in the same order, so corner i+N lies above corner i.
    /// </summary>
    private static Vector3[] CalcVerts(int N)
    {
        Vector3[] verts = new Vector3[N * 2];

        float frac = (2 * Mathf.PI) / N;

        for (int i = 0; i < N; ++i)
        {
            float angle = frac * i;

            float sin = Mathf.Sin(angle);
            float cos = Mathf.Cos(angle);

            verts[i] = new Vector3(cos, sin, -1);
            verts[i + N] = new Vector3(cos, sin, 1);
        }

        return verts;
    }
    /// <summary>
    /// Slot 0 is the cylinder axis. The rest are side normals pointing at side midpoints, half a
    /// step off the corners; N/2 suffice because opposite sides are parallel when N is even. For N
    /// = 4 they sit at 45° and 135°. They are stored as (x, 0, z), unlike Verts, which use x and y.
    /// </summary>
    private static Vector3[] CalcAxes(int N)
    {
        int halfN = N >> 1;

        Vector3[] axes = new Vector3[1 + halfN];

        axes[0] = new Vector3(0, 1, 0);

        float frac = (2 * Mathf.PI) / N;
        float offs = frac * 0.5f;

        for (int i = 0;
            i < halfN;
            ++i)
        {
            float angle = offs + frac * i;

            float cos = Mathf.Cos(angle);
            float sin = Mathf.Sin(angle);

            axes[i + 1] = new Vector3(cos, 0, sin);
        }

        return axes;
    }

    /// <summary>
    /// Each entry is the matching side normal turned 90° in the plane, i.e. the direction along
    /// that side.
    /// </summary>
    private static Vector3[] CalcEdges(int N)
    {
        int halfN = N >> 1;

        Vector3[] edges = new Vector3[1 + halfN];

        edges[0] = new Vector3(0, 1, 0);

        float frac = (2 * Mathf.PI) / N;
        float offs = frac * 0.5f;

        for (int i = 0;
            i < halfN;
            ++i)
        {
            float angle = offs + frac * i;

            float cos = Mathf.Cos(angle);
            float sin = Mathf.Sin(angle);

            edges[i + 1] = new Vector3(-sin, 0, cos);
        }

        return edges;
    }

    /// <summary>
    /// Slot 0 is always Y, whatever from[0] holds, and the other entries map x onto X and z onto Z.
    /// A given target must be at least as long as from.
    /// </summary>
    private static Vector3[] CopyAxes(Vector3[] to, Vector3[] from, Vector3 X, Vector3 Y, Vector3 Z)
    {
        int N = from.Length;

        if (to == null) to = new Vector3[N];

        to[0] = Y;
        for (int i = 1;
            i < N;
            ++i)
        {
            Vector3 d = from[i];
            to[i] = d.x * X + d.z * Z;
        }

        return to;
    }

    private static Vector3[] GetVerts(int N)
    {
        Vector3[] verts;
        if (!savedVerts.TryGetValue(N, out verts))
        {
            verts = CalcVerts(N);
            savedVerts.Add(N, verts);
        }

        return verts;
    }
    private static Vector3[] GetBaseAxes(int N)
    {
        Vector3[] axes;
        if (!savedAxes.TryGetValue(N, out axes))
        {
            axes = CalcAxes(N);
            savedAxes.Add(N, axes);
        }

        return axes;
    }

    private static Vector3[] GetBaseEdges(int N)
    {
        Vector3[] edges;
        if (!savedEdges.TryGetValue(N, out edges))
        {
            edges = CalcEdges(N);
            savedEdges.Add(N, edges);
        }

        return edges;
    }

    //
    // Updates the current cylinder shape to reflect the cylinders's data.
    //
    public void Update(Vector3 P, Vector2 extents, Vector3 X, Vector3 Y, Vector3 Z)
    {
        this.P = P;

        this.extents = extents;

        this.X = X;
        this.Y = Y;
        this.Z = Z;

        // Find the half side length and the apothem
        float vertexAngle = Mathf.PI / (Verts.Length / 2);
        // Verts holds 2N entries, so this recovers N. An update never changes the side count.
        sideLength = Mathf.Sin(vertexAngle) * extents.x;
        apothem = sideLength / Mathf.Tan(vertexAngle);

        CopyAxes(Axes, baseAxes, X, Y, Z);
        CopyAxes(Edges, baseEdges, X, Y, Z);
    }


    // 0~N-1 is the bottom face, N~2N-1 is the top face
    public int NumCorners { get { return Verts.Length; } }
    public Vector3 GetCorner(int i)
    {
        Vector3 v = Verts[i];

        return P + extents.x * (X * v.x + Z * v.y) + Y * (v.z * extents.y);
    }

    public Vector3 GetSlabCorner(int i)
    {
        Vector3 v = Verts[i];

        return extents.x * (X * v.x + Z * v.y);
    }

    public Vector3 Center { get { return P; } set { P = value; } }

    public void FindInterval(Vector3 Axis, out float c, out float e)
    {
        c = Vector3.Dot(Axis, P);

        float a = Mathf.Abs(Vector3.Dot(GetSlabCorner(0), Axis));

        // j runs from 1 to N/2 − 1, so together with corner 0 the first N/2 corners are tested.
        // The rest are their negatives because N is even; for N = 8, corners 0~3 are tested.
        for (int i = Axes.Length - 1, j = 1;
            j < i;
            ++j)
        {
            a = Mathf.Max(a, Mathf.Abs(Vector3.Dot(GetSlabCorner(j), Axis)));
        }

        float f = Mathf.Abs(Vector3.Dot(Y, Axis)) * extents.y;

        e = f + a;
    }
    public void FindSlab(Vector3 Axis, out float min, out float max)
    {
        float c = 1.0f;
        float e = 1.0f;

        FindInterval(Axis, out c, out e);

        min = c - e;
        max = c + e;
    }

    /// <summary>
    /// One cap normal plus one normal per pair of parallel sides, 1 + N/2 in all.
    /// </summary>
    public int NumFaceDirs { get { return Axes.Length; } }
    public Vector3 GetFaceDir(int i) { return Axes[i]; }

    public int NumEdgeDirs { get { return Edges.Length; } }
    public Vector3 GetEdgeDir(int i) { return Edges[i]; }

    public int GetSupportVerts(Vector3 X, Vector3[] verts)
    {
        Vector3 v = GetCorner(0);

        float d = Vector3.Dot(X, v);

        // The smallest projection on X wins, ties keep the lower index, and one vertex is always
        // written.
        for (int i = Verts.Length, j = 1;
            j < i;
            ++j)
        {
            Vector3 w = GetCorner(j);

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

    private static int Sign(float x) { return (x < 0) ? 0 : 1; }
    private static bool SignBool(float x) { return (x < 0) ? false : true; } // only used for Code Optimization :)

    //
    // Gets the closest point within the cylinder to the point provided.
    //
    public Vector3 GetClosestPoint(Vector3 point)
    {
        // Clamp the point along the cylinder axis
        Vector3 Delta = point - P;
        Vector3 result = Y * Mathf.Clamp(Vector3.Dot(Delta, Y), -extents.y, extents.y);

        int best = 0;

        // Verts.Length is 2N, so this is N/2.
        int halfCount = Verts.Length >> 2;

        bool first = false;

        for (int i = 0;
            i < halfCount;
            ++i)
        {
            Vector3 ti = Verts[i];

            // Cross(Y, radial) is the in-plane direction perpendicular to the line through corner
            // i. The sign of Delta on it tells which side of that line the point lies on.
            ti = Vector3.Cross(Y, X * ti.x + Z * ti.y);

            if (SignBool(Vector3.Dot(Delta, ti)))
            {
                ++best;
            }
            else
            {
                if (i == 0)
                    first = true;
            }
        }

        if (best == halfCount || (first && best > 0))
        {
            best = halfCount - best;
        }

        // next always falls in 1~N/2, skipping slot 0 of Axes and Edges, which holds the cylinder
        // axis. With N/2 = 4, best 0 gives 4 and best 1 gives 1.
        int next = 1 + (best + halfCount - 1) % halfCount;
        Vector3 axis0 = Edges[next];
        Vector3 axis1 = Axes[next];
        float c0 = Vector3.Dot(Delta, axis0);
        float c1 = Vector3.Dot(Delta, axis1);
        float E0 = sideLength;
        float E1 = apothem;

        // Clamps along the side to the half side length and along the normal to the apothem.
        result += axis0 * Mathf.Clamp(c0, -E0, E0) + axis1 * Mathf.Clamp(c1, -E1, E1);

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
        BC_ColliderCylinderN.DrawCylinder(this, offset);
    }
}
