/*
 * Wraps a transform-attached box as collision shapes: the serialized center and half-extents are
 * in local space and are scaled, rotated and moved into world space on demand. OBB builds a fresh
 * world box on every read. Shape builds one lazily, caches it, and depends on ResetShape to move
 * that same instance in place after the transform changes. Bounds gives the world axis-aligned
 * box, and the line and sphere tests move the other shape into the box's frame to test it against
 * an axis-aligned box.
 */
using System;
using UnityEngine;

/// <summary>
/// Oriented bounding box collider.
/// </summary>
public class BC_ColliderOBB : BC_Collider {

  /// <summary>
  /// Cached world shape returned by Shape; it stays null until the first read, then is reused and
  /// refreshed only through ResetShape.
  /// </summary>
  BC_OBB savedShape;

  [SerializeField]
  private Vector3 _center = Vector3.zero;
  /// <summary>
  /// These are half-sizes, not full sizes: the default 0.5 per axis makes a 1×1×1 box before
  /// scaling.
  /// </summary>
  [SerializeField]
  private Vector3 _extents = Vector3.one * 0.5f;

  // public interface

  public Vector3 Center {
    get { return _center; }
    set { _center = value; }
  }
  public Vector3 Extents {
    get { return _extents; }
    set { _extents = value; }
  }
  
  // correct rounding issues common with transform.up/forward/right vectors
  private static Vector3 FixVec(Vector3 X){
    // Components within 1e-6 of zero snap to 0 and those past 0.9999 in magnitude snap to ±1, so
    // (0.99995, 3e-7, -0.0001) becomes (1, 0, -0.0001); values in between pass unchanged.
    if (Mathf.Abs(X.x) < 1e-06f) X.x = 0;
    else if (Mathf.Abs(X.x) > 0.9999f) X.x = Mathf.Sign(X.x);
    if (Mathf.Abs(X.y) < 1e-06f) X.y = 0;
    else if (Mathf.Abs(X.y) > 0.9999f) X.y = Mathf.Sign(X.y);
    if (Mathf.Abs(X.z) < 1e-06f) X.z = 0;
    else if (Mathf.Abs(X.z) > 0.9999f) X.z = Mathf.Sign(X.z);
    return X;
  }
  public BC_OBB OBB {
    get {
      Vector3 X = FixVec(transform.right), Y = FixVec(transform.up), Z = FixVec(transform.forward);
      // Extents are scaled component-wise, so _extents (0.5, 0.5, 0.5) with lossyScale (2, 1, 4)
      // gives world half-extents (1, 0.5, 2).
      return new BC_OBB(transform.TransformPoint(_center), BC_Utils.Math.CompMul(_extents, transform.lossyScale), X, Y, Z);
    }
  }

  public override BC_Shape Shape {
    get {
      // ResetShape does nothing until this first read creates the instance.
      if(savedShape == null) {
        savedShape = OBB;
      }
      return savedShape;
    }
  }
  public override void ResetShape() {
    // Updates the cached object in place, so code holding the Shape reference sees the new pose;
    // before the first Shape read there is nothing to update.
    if(savedShape != null){
      savedShape.Update(transform.TransformPoint(_center), BC_Utils.Math.CompMul(_extents, transform.lossyScale), transform.right, transform.up, transform.forward);
    }
  }

  public override Bounds Bounds {
    get {
      Vector3 scaledExtents = BC_Utils.Math.CompMul(_extents, transform.lossyScale);
      Vector3 X = transform.right * scaledExtents[0];
      Vector3 Y = transform.up * scaledExtents[1];
      Vector3 Z = transform.forward * scaledExtents[2];

      // Each world-axis size is twice the sum of the absolute projections of the three scaled
      // half-axes; half-extents (1, 1, 1) turned 45° about Y give X=(0.707, 0, -0.707) and
      // Z=(0.707, 0, 0.707), so the size is (2.83, 2, 2.83).
      Vector3 bounds = new Vector3(
          2 * (Mathf.Abs(X.x) + Mathf.Abs(Y.x) + Mathf.Abs(Z.x)),
          2 * (Mathf.Abs(X.y) + Mathf.Abs(Y.y) + Mathf.Abs(Z.y)),
          2 * (Mathf.Abs(X.z) + Mathf.Abs(Y.z) + Mathf.Abs(Z.z))
      );

      return new Bounds(transform.TransformPoint(_center), bounds);
    }
  }

  // intersection methods

  public bool Intersects(BC_LineSegment line, out BC_TraceHitData hit) {
    // The full inverse matrix removes scale as well, so the box is tested with the unscaled local
    // center and extents.
    line = transform.worldToLocalMatrix * line;
    if(BC_Intersections.Line_AABB(line.P0, line.P1, new BC_AABB(_center, _extents), out hit)) {
      hit = transform.localToWorldMatrix * hit;
      return true;
    }
    // On a miss the out parameter is reset to a default value.
    hit = new BC_TraceHitData();
    return false;
  }

  public bool Overlaps(BC_OBB obb) {
    // Builds a new OBB from the current transform instead of reading the cached Shape.
    return BC_Intersections.OBB_OBB(OBB, obb);
  }

  public bool Overlaps(BC_Sphere sphere) {
    // The sphere is moved into a frame that removes only rotation and translation, so the AABB has
    // to use the scaled center and extents. A copy is moved, so the caller's sphere stays put.
    var local = new BC_Sphere(Quaternion.Inverse(transform.rotation) * (sphere.P - transform.position), sphere.R);
    return BC_Intersections.Sphere_AABB(local, new BC_AABB(BC_Utils.Math.CompMul(_center, transform.lossyScale), BC_Utils.Math.CompMul(_extents, transform.lossyScale)));
  }

  // draw miscellaneous

  public static void DrawOBB(BC_OBB obb, Vector3 offset) {
    // Corners 0–3 form the bottom ring and 4–7 the top ring in matching order, so the twelve lines
    // are the two rings plus the four edges joining i to i+4.
    Vector3 v0 = obb.GetCorner(0) + offset;
    Vector3 v1 = obb.GetCorner(1) + offset;
    Vector3 v2 = obb.GetCorner(2) + offset;
    Vector3 v3 = obb.GetCorner(3) + offset;
    Vector3 v4 = obb.GetCorner(4) + offset;
    Vector3 v5 = obb.GetCorner(5) + offset;
    Vector3 v6 = obb.GetCorner(6) + offset;
    Vector3 v7 = obb.GetCorner(7) + offset;
  
    Gizmos.DrawLine(v0, v1);
    Gizmos.DrawLine(v1, v2);
    Gizmos.DrawLine(v2, v3);
    Gizmos.DrawLine(v3, v0);
    Gizmos.DrawLine(v4, v5);
    Gizmos.DrawLine(v5, v6);
    Gizmos.DrawLine(v6, v7);
    Gizmos.DrawLine(v7, v4);
    Gizmos.DrawLine(v0, v4);
    Gizmos.DrawLine(v1, v5);
    Gizmos.DrawLine(v2, v6);
    Gizmos.DrawLine(v3, v7);
  }
}
