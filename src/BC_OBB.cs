/*
 * Oriented box stored as a world center, three axis vectors and per-axis half-extents. It answers
 * the queries a shape-versus-shape test needs: intervals projected on a direction, face and edge
 * directions, support features, closest points, corners and world bounds. Most queries project the
 * three scaled half-axes onto a direction and sum their absolute values. Update overwrites the
 * fields and reuses the Axes array, so holders of the instance see the new pose.
 */
using System;
using UnityEngine;

/// <summary>
/// Oriented bounding box shape.
/// </summary>
public class BC_OBB : BC_Shape {
  /// <summary>
  /// Both thresholds apply to raw dot products. Above 0.9999 a direction counts as parallel to an
  /// axis, and below 0.0026 it counts as perpendicular. This holds only when the direction and the
  /// axes are unit length.
  /// </summary>
  const float FaceThresh = 0.9999f;
  const float EdgeThresh = 0.0026f;
  public Vector3 P;
  public Vector3 extents;
  public Vector3[] Axes;
  public BC_OBB(Vector3 pos, Vector3 extents, Vector3 X, Vector3 Y, Vector3 Z){
    P = pos;
    this.extents = extents;
    Axes = new Vector3[]{ X, Y, Z };
  }
  /// <summary>
  /// Unit cube corners: indices 0–3 lie at y=-1 and 4–7 at y=+1, each ring going around in the same
  /// order.
  /// </summary>
  static readonly Vector3[] Verts = new Vector3[]{
    new Vector3(-1, -1, -1), new Vector3(1, -1, -1), new Vector3(1, -1, 1), new Vector3(-1, -1, 1),
    new Vector3(-1, 1, -1), new Vector3(1, 1, -1), new Vector3(1, 1, 1), new Vector3(-1, 1, 1)
  };
  /// <summary>
  /// Rows come in pairs per axis: rows 0 and 1 hold the x=-1 and x=+1 corners, 2 and 3 the y faces,
  /// 4 and 5 the z faces, which lets GetSupportVerts pick row i*2 or i*2+1.
  /// </summary>
  static readonly int[,] Faces = new int[,]{
    { 4, 0, 3, 7 }, { 1, 5, 6, 2 }, { 0, 1, 2, 3 }, { 7, 6, 5, 4 }, { 5, 1, 0, 4 }, { 6, 7, 3, 2 }
  };

  public Vector3 Center {
    get { return P; }
    set { P = value; }
  }
  public Bounds Bounds {
    get {
      float xSize = SlabSize(Vector3.right), ySize = SlabSize(Vector3.up), zSize = SlabSize(Vector3.forward);
      return new Bounds(P, 2f * Vector3.right * xSize + 2f * Vector3.up * ySize + 2f * Vector3.forward * zSize);
    }
  }

  public void FindInterval(Vector3 X, out float c, out float e) {
    c = Vector3.Dot(X, P);
    // e is the half-width of the box's shadow on X, so the box covers c-e to c+e; with X equal to
    // Axes[0] and orthogonal unit axes, e is extents[0].
    e = Mathf.Abs(Vector3.Dot(X, Axes[0]) * extents[0]) + Mathf.Abs(Vector3.Dot(X, Axes[1]) * extents[1]) + Mathf.Abs(Vector3.Dot(X, Axes[2]) * extents[2]);
  }
  public void FindSlab(Vector3 X, out float min, out float max) {
    float c = Vector3.Dot(X, P);
    float xSlab = Mathf.Abs(Vector3.Dot(X, Axes[0]) * extents[0]);
    float ySlab = Mathf.Abs(Vector3.Dot(X, Axes[1]) * extents[1]);
    float zSlab = Mathf.Abs(Vector3.Dot(X, Axes[2]) * extents[2]);
    float e = xSlab + ySlab + zSlab;
    min = c - e;
    max = c + e;
  }
  public float SlabSize(Vector3 X) {
    float xSlab = Mathf.Abs(Vector3.Dot(X, Axes[0]) * extents[0]);
    float ySlab = Mathf.Abs(Vector3.Dot(X, Axes[1]) * extents[1]);
    float zSlab = Mathf.Abs(Vector3.Dot(X, Axes[2]) * extents[2]);
    return xSlab + ySlab + zSlab;
  }

  public int NumFaceDirs {
    get { return 3; }
  }
  public Vector3 GetFaceDir(int i) {
    return Axes[i];
  }
  public int NumEdgeDirs {
    get { return 3; }
  }
  public Vector3 GetEdgeDir(int i) {
    return Axes[i];
  }

  public Vector3 GetClosestPoint(Vector3 point) {
    Vector3 diff = point - P;
    Vector3 closestPoint = P;

    for (int i = 0; i < 3; i++) {
      // Clamping the offset along each axis to ±extent finds the nearest point inside, which
      // requires the axes to be unit length and mutually orthogonal.
      float dist = Mathf.Clamp(Vector3.Dot(Axes[i], diff), -extents[i], extents[i]);
      closestPoint = closestPoint + Axes[i] * dist;
    }
    return closestPoint;
  }

  /// <summary>
  /// Finds the feature with the smallest projection on X. When X nearly matches an axis it returns
  /// that whole face. When X is nearly perpendicular to one axis it returns an edge, and otherwise
  /// a single corner. verts must have room for 4 points.
  /// </summary>
  public int GetSupportVerts(Vector3 X, Vector3[] verts) {
    Vector3 dots = Vector3.zero;
    for (int i = 0; i < 3; i++) {
      dots[i] = Vector3.Dot(X, Axes[i]);
      if (Mathf.Abs(dots[i]) > FaceThresh) {
        // Multiplying Verts by -extents flips a row's side, so a negative dot picks row i*2, the
        // -1 corners, and yields the face on the +axis side, which projects least on X.
        int ind = Mathf.Sign(dots[i]) == -1 ? i * 2 : i * 2 + 1;
        for (int j = 0; j < 4; j++) {
          Vector3 pos = Verts[Faces[ind, j]];
          verts[j] = P + Axes[0] * (pos.x * -extents[0]) + Axes[1] * (pos.y * -extents[1]) + Axes[2] * (pos.z * -extents[2]);
        }
        return 4;
      }
    }
    for (int i = 0; i < 3; i++) {
      if (Mathf.Abs(dots[i]) < EdgeThresh) {
        // edge
        int next = (i + 1) % 3, prev = (i + 2) % 3;
        // The edge runs along axis i, and each of the other two axes puts it on the side opposite
        // the sign of that axis's dot.
        Vector3 center = P + Axes[next] * (Mathf.Sign(dots[next]) * -extents[next]) + Axes[prev] * (Mathf.Sign(dots[prev]) * -extents[prev]);
        verts[0] = center + Axes[i] * -extents[i];
        verts[1] = center - Axes[i] * -extents[i];
        return 2;
      }
    }

    verts[0] = P + Axes[0] * (Mathf.Sign(dots[0]) * -extents[0]) + Axes[1] * (Mathf.Sign(dots[1]) * -extents[1]) + Axes[2] * (Mathf.Sign(dots[2]) * -extents[2]);
    return 1;
  }

  public int NumCorners {
    get { return 8; }
  }
  public Vector3 GetCorner(int i) {
    Vector3 pos = BC_Utils.Math.CompMul(Verts[i], extents);
    return P + Axes[0] * pos.x + Axes[1] * pos.y + Axes[2] * pos.z;
  }

  public void Update(Vector3 P, Vector3 e, Vector3 X, Vector3 Y, Vector3 Z) {
    this.P = P;
    extents = e;
    Axes[0] = X;
    Axes[1] = Y;
    Axes[2] = Z;
  }

  public void DrawDebug(Vector3 offset) {
    BC_ColliderOBB.DrawOBB(this, offset);
  }

  /// <summary>
  /// Extents are copied unchanged, while the center is transformed as a point and the axes as
  /// directions, so any scale in M stays in the axis lengths.
  /// </summary>
  public static BC_OBB operator *(Matrix4x4 M, BC_OBB obb) {
    return new BC_OBB(M.MultiplyPoint3x4(obb.P), obb.extents, M.MultiplyVector(obb.Axes[0]), M.MultiplyVector(obb.Axes[1]), M.MultiplyVector(obb.Axes[2]));
  }
}
