/*
 * Triangular prism: a right triangle in the plane of Axes[0] and Axes[2], with corners (-x,-z),
 * (x,-z) and (x,z) around P, swept ±y along Axes[1]. The constructor and Update derive two extra
 * axes and the half-length w of the slanted edge, which the closest-point and face and edge
 * queries use. Projection queries start from the three mid-height triangle corners and add the
 * half-height shadow. FindInterval and SlabSize reuse the same numbers as FindSlab.
 */
using System;
using UnityEngine;

/// <summary>
/// Prism shape.
/// </summary>
public class BC_Prism : BC_Shape {
  const float FaceThresh = 0.9999f;
  const float EdgeThresh = 0.0026f;
  public Vector3 P;
  public Vector4 extents;
  public Vector3[] Axes;
  public BC_Prism(Vector3 P, Vector3 E, Vector3 X, Vector3 Y, Vector3 Z) {
    this.P = P;
    this.extents = E;
    // w is half the hypotenuse from (-x,-z) to (x,z), which passes through P; x=3 and z=4 give
    // w=5.
    extents.w = Mathf.Sqrt(E.x * E.x + E.z * E.z);
    // W points along Z minus X, and Axes[4] is perpendicular to W and Y; with world axes as X, Y
    // and Z, W=(-0.707, 0, 0.707) and Axes[4]=(-0.707, 0, -0.707).
    Vector3 W = -(X - Z).normalized;
    Axes = new Vector3[]{X, Y, Z, W, Vector3.Cross(W, Y).normalized};
  }
  /// <summary>
  /// Six unit corners: 0–2 form the bottom triangle at y=-1 and 3–5 the top one, in the same order.
  /// </summary>
  static readonly Vector3[] Verts = new Vector3[]{
    new Vector3(-1, -1, -1), new Vector3(1, -1, -1), new Vector3(1, -1, 1), 
    new Vector3(-1, 1, -1), new Vector3(1, 1, -1), new Vector3(1, 1, 1)
  };
  /// <summary>
  /// The rows are the x=+1 face, the bottom and top triangles, the z=-1 face and the slanted face;
  /// a leading -1 marks a triangle row whose three corners follow it.
  /// </summary>
  static readonly int[,] Faces = new int[,]{
    { 1, 4, 5, 2 }, { -1, 0, 1, 2 }, { -1, 5, 4, 3 }, { 4, 1, 0, 3 }, { 0, 2, 5, 3 }
  };

  public Vector3 Center {
    get { return P; }
    set { P = value; }
  }
  public Bounds Bounds {
    get {
      Vector3 X = Axes[0] * extents[0];
      Vector3 Z = Axes[2] * extents[2];
      Vector3 A = P - X - Z;
      Vector3 B = P + X - Z;
      Vector3 C = P + X + Z;
      Vector3 minVecBounds = BC_Utils.Math.Min(A, B, C), maxVecBounds = BC_Utils.Math.Max(A, B, C);
      // find size along axes
      Vector3 ySize = BC_Utils.Math.AbsVec(Axes[1]) * extents[1];
      // Widens the mid-height triangle's box by the reach of the half-height axis along each world
      // axis.
      minVecBounds -= ySize;
      maxVecBounds += ySize;
      return new Bounds((minVecBounds + maxVecBounds) * 0.5f, maxVecBounds - minVecBounds);
    }
  }

  public void FindInterval(Vector3 X, out float c, out float e) {
    float min, max;
    FindSlab(X, out min, out max);
    c = (min + max) * 0.5f;
    // Corners projecting to -1, 1 and 3 with a half-height shadow of 0.5 give min -1.5 and max
    // 3.5, so c=1 and e=2.5.
    e = (max - min) * 0.5f;
  }
  public void FindSlab(Vector3 X, out float min, out float max) {
    Vector3 A = Axes[0] * extents[0];
    Vector3 Z = Axes[2] * extents[2];
    Vector3 quadA = P - A - Z;
    Vector3 quadB = P + A - Z;
    Vector3 quadC = P + A + Z;
    float quadDist1 = Vector3.Dot(X, quadA);
    float quadDist2 = Vector3.Dot(X, quadB);
    float quadDist3 = Vector3.Dot(X, quadC);
    float ySlab = Mathf.Abs(Vector3.Dot(X, Axes[1])) * extents[1];
    min = BC_Utils.Math.Min(quadDist1, quadDist2, quadDist3) - ySlab;
    max = BC_Utils.Math.Max(quadDist1, quadDist2, quadDist3) + ySlab;
  }
  public float SlabSize(Vector3 X) {
    Vector3 A = Axes[0] * extents[0];
    Vector3 Z = Axes[2] * extents[2];
    // find projection along prism height axis 
    Vector3 A1 = -A - Z;
    Vector3 B = A - Z;
    Vector3 C = A + Z;
    float ySlab = Mathf.Abs(Vector3.Dot(X, Axes[1])) * extents[1];
    float quadDist1 = Vector3.Dot(X, A1);
    float quadDist2 = Vector3.Dot(X, B);
    float quadDist3 = Vector3.Dot(X, C);
    float triMin = BC_Utils.Math.Min(quadDist1, quadDist2, quadDist3), triMax = BC_Utils.Math.Max(quadDist1, quadDist2, quadDist3);
    // Corners are taken relative to P, so this equals FindInterval's e; the same numbers give
    // (3-(-1))/2 + 0.5 = 2.5.
    return (triMax - triMin) * 0.5f + ySlab;
  }

  public int NumFaceDirs {
    get { return 4; }
  }
  public Vector3 GetFaceDir(int i) {
    return Axes[i];
  }
  public int NumEdgeDirs {
    get { return 4; }
  }
  public Vector3 GetEdgeDir(int i) {
    // Skips Axes[3], so index 3 returns Axes[4], the slanted edge direction; W serves only as a
    // face direction.
    return Axes[i + (i < 3 ? 0 : 1)];
  }

  public int NumCorners {
    get { return 6; }
  }
  public Vector3 GetCorner(int i) {
    Vector3 pos = BC_Utils.Math.CompMul(Verts[i], extents);
    return P + Axes[0] * pos.x + Axes[1] * pos.y + Axes[2] * pos.z;
  }

  public int GetSupportVerts(Vector3 X, Vector3[] verts) {
    // Every dot except Z's is negated, so a large positive value selects the one face whose
    // corners project least on X. Y is also checked for the other sign because only along Y are
    // both ends faces.
    Vector4 dots = Vector3.zero;
    for (int i = 0; i < 4; i++) {
      dots[i] = Vector3.Dot(X, Axes[i]);
      if (i != 2) dots[i] = -dots[i];
      if (dots[i] > FaceThresh || (i == 1 && dots[i] < -FaceThresh)) {
        // found face
        int ind = i;
        // Maps the axis to its Faces row: i=0 to row 0, i=1 to row 1 or 2 by sign, i=2 to row 3,
        // i=3 to row 4.
        if (i > 1) ind++;
        else if (i == 1 && dots[i] > 0) ind++;
        if (Faces[ind, 0] == -1) {
          for (int j = 1; j < 4; j++) {
            verts[j - 1] = GetCorner(Faces[ind, j]);
          }
          return 3;
        } else {
          for (int j = 0; j < 4; j++) {
            verts[j] = GetCorner(Faces[ind, j]);
          }
          return 4;
        }
      }
    }
    // find support vertex
    Vector3 bestPos = GetCorner(0);
    // With no face found, falls back to the single corner with the smallest projection on X;
    // prisms get no edge case.
    float bestDot = Vector3.Dot(bestPos, X);
    for (int i = 1; i < 6; i++) {
      Vector3 curPos = GetCorner(i);
      float curDot = Vector3.Dot(curPos, X);
      if (curDot < bestDot) {
        bestDot = curDot;
        bestPos = curPos;
      }
    }
    verts[0] = bestPos;
    return 1;
  }

  public Vector3 GetClosestPoint(Vector3 point) {
    Vector3 diff = point - P;
    float xDist = Vector3.Dot(diff, Axes[0]) - extents.x, zDist = Vector3.Dot(diff, Axes[2]) + extents.z;
    // When diff·X < x, diff·Z > -z and the point lies outside the slanted face, it is projected onto
    // the slanted face through P and clamped to ±y and ±w. Otherwise it is clamped to the enclosing box.
    float slantDist = Vector3.Dot(diff, Axes[2]) * extents.x - Vector3.Dot(diff, Axes[0]) * extents.z;
    // With world axes and x=z=1, an offset of (-1, 0, 1) gives xDist -2, zDist 2 and slantDist 2,
    // takes this branch and projects to 0 on Axes[4], returning P.
    if (xDist < 0f && zDist > 0f && slantDist > 0f) {
      Vector3 closestPoint = P;
      closestPoint += Axes[1] * Mathf.Clamp(Vector3.Dot(Axes[1], diff), -extents[1], extents[1]);
      closestPoint += Axes[4] * Mathf.Clamp(Vector3.Dot(Axes[4], diff), -extents[3], extents[3]);
      return closestPoint;
    }

    Vector3 closestPoint2 = P;
    for (int i = 0; i < 3; i++) {
      float dist = Mathf.Clamp(Vector3.Dot(Axes[i], diff), -extents[i], extents[i]);
      closestPoint2 = closestPoint2 + Axes[i] * dist;
    }
    return closestPoint2;
  }

  public void Update(Vector3 P, Vector3 E, Vector3 X, Vector3 Y, Vector3 Z) {
    this.P = P;
    extents = E;
    extents.w = Mathf.Sqrt(E.x * E.x + E.z * E.z);
    Vector3 W = -(X - Z).normalized;
    // Builds a fresh Axes array, so an array read from the previous pose is left unchanged.
    Axes = new Vector3[]{X, Y, Z, W, Vector3.Cross(W, Y).normalized};
  }

  public void DrawDebug(Vector3 offset) {
    BC_ColliderPrism.DrawPrism(this, offset);
  }

}
