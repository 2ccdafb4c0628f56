/*
 * Finite rectangle in 3D: center P, normal N, two in-plane axes and their half-sizes. It has no
 * thickness, so projections onto a direction use only the two in-plane axes and the closest point
 * drops the offset along the normal. Update overwrites the fields and reuses the Axes array.
 */
using UnityEngine;

/// <summary>
/// Plane shape.
/// </summary>
public class BC_Plane : BC_Shape {
  public Vector3 P, N;
  public Vector3[] Axes;
  public Vector2 extents;
  public BC_Plane(Vector3 P, Vector3 N, Vector3 X, Vector3 Y, Vector2 extents) {
    this.P = P;
    this.N = N;
    Axes = new Vector3[]{ X, Y };
    this.extents = extents;
  }
  /// <summary>
  /// Unit corners go around the rectangle, so consecutive indices and 3→0 are its edges.
  /// </summary>
  static readonly Vector2[] Verts = new Vector2[]{ 
    new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) 
  };

  public void Update(Vector3 P, Vector3 N, Vector3 X, Vector3 Y, Vector2 extents) {
    this.P = P;
    this.N = N;
    Axes[0] = X;
    Axes[1] = Y;
    this.extents = extents;
  }

  public int NumCorners {
    get { return 4; }
  }
  public Vector3 GetCorner(int i) {
    Vector2 scale = Verts[i];
    return P + (scale.x * Axes[0] * extents.x + scale.y * Axes[1] * extents.y);
  }

  public Vector3 Center {
    get { return P; }
    set { P = value; }
  }
  public void FindInterval(Vector3 X, out float c, out float e) {
    c = Vector3.Dot(X, P);
    // N plays no part: a zero-thickness rectangle's shadow on X comes only from its two half-axes.
    e = Mathf.Abs(Vector3.Dot(X, Axes[0]) * extents.x) + Mathf.Abs(Vector3.Dot(X, Axes[1]) * extents.y);
  }
  public void FindSlab(Vector3 X, out float min, out float max) {
    float c = Vector3.Dot(X, P);
    float e = Mathf.Abs(Vector3.Dot(X, Axes[0]) * extents.x) + Mathf.Abs(Vector3.Dot(X, Axes[1]) * extents.y);
    min = c - e; 
    max = c + e;
  }
  public float SlabSize(Vector3 X) {
    float xSlab = Mathf.Abs(Vector3.Dot(X, Axes[0]) * extents.x);
    float ySlab = Mathf.Abs(Vector3.Dot(X, Axes[1]) * extents.y);
    return xSlab + ySlab;
  }

  public int NumFaceDirs {
    get { return 1; }
  }
  public Vector3 GetFaceDir(int i) {
    // i is ignored because the one face direction is the normal.
    return N;
  }
  public int NumEdgeDirs {
    get { return 2; }
  }
  public Vector3 GetEdgeDir(int i) {
    return Axes[i];
  }

  /// <summary>
  /// Returns only the corner with the smallest projection on X. The strict comparison means ties
  /// keep the lower index. A direction along N still gets one corner rather than the whole face.
  /// </summary>
  public int GetSupportVerts(Vector3 X, Vector3[] verts) {
    Vector3 bestPos = GetCorner(0);
    float bestDot = Vector3.Dot(X, bestPos);

    for (int i = 1; i < 4; i++) {
      Vector3 curPos = GetCorner(i);
      float curDot = Vector3.Dot(curPos, X);
      if (curDot < bestDot) {
        bestPos = curPos;
        bestDot = curDot;
      }
    }
    verts[0] = bestPos;
    return 1;
  }

  public Vector3 GetClosestPoint(Vector3 point) {
    Vector3 diff = point - P;
    // Clamps the in-plane coordinates to ±extents and drops the part along N. With extents (1, 1),
    // an offset of 3 along Axes[0], 0.5 along Axes[1] and 2 along N gives P + Axes[0] +
    // 0.5·Axes[1].
    return P + Axes[0] * Mathf.Clamp(Vector3.Dot(Axes[0], diff), -extents.x, extents.x) + Axes[1] * Mathf.Clamp(Vector3.Dot(Axes[1], diff), -extents.y, extents.y);
  }

  public Bounds Bounds {
    get {
      return new Bounds(P, Vector3.right * SlabSize(Vector3.right) * 2f + Vector3.up * SlabSize(Vector3.up) * 2f + Vector3.forward * SlabSize(Vector3.forward) * 2f);
    }
  }

  public void DrawDebug(Vector3 offset) {
    BC_ColliderPlane.DrawPlane(this, offset);
  }
}
