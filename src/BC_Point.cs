/*
 * Zero-size point shape: every projection collapses to one value, it reports no face or edge
 * directions, and its support vertex, closest point and bounds are all the point itself.
 */
using UnityEngine;

/// <summary>
/// Point shape.
/// </summary>
public class BC_Point : BC_Shape {
  public Vector3 P;

  public BC_Point(Vector3 P) {
    this.P = P;
  }

  public Vector3 Center {
    get { return P; }
    set { P = value; }
  }
  public void FindInterval(Vector3 X, out float center, out float extents) {
    center = Vector3.Dot(X, P);
    extents = 0;
  }
  public void FindSlab(Vector3 X, out float min, out float max) {
    min = max = Vector3.Dot(X, P);
  }

  /// <summary>
  /// The counts are zero, so a loop bounded by them skips the getters below, which return the zero
  /// vector.
  /// </summary>
  public int NumFaceDirs {
    get { return 0; }
  }
  public Vector3 GetFaceDir(int i) {
    return Vector3.zero;
  }
  public int NumEdgeDirs {
    get { return 0; }
  }
  public Vector3 GetEdgeDir(int i) {
    return Vector3.zero;
  }

  public int GetSupportVerts(Vector3 X, Vector3[] verts) {
    verts[0] = P;
    return 1;
  }

  public Vector3 GetClosestPoint(Vector3 point) {
    return P;
  }

  public Bounds Bounds {
    get { return new Bounds(P, Vector3.zero); }
  }
  public void Update(Vector3 P) {
    this.P = P;
  }
  public void DrawDebug(Vector3 offset) {
    BC_ColliderPoint.DrawPoint(this, offset);
  }
}
