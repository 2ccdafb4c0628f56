/*
 * Turns a serialized local center and half-size into a world-space BC_AABB: the transform moves
 * the center and its lossy scale stretches the extents, but rotation never turns the box. Shape
 * builds the box on first read and caches it, and ResetShape refreshes that cached box in place,
 * so it reflects the transform only as of the last ResetShape.
 */
using UnityEngine;

using BCMathMD = BC_Utils.Math;

public class BC_ColliderAABB : BC_Collider {
  [SerializeField]
  private Vector3 _center = Vector3.zero;
  [SerializeField]
  private Vector3 _extents = Vector3.one;
  private BC_AABB savedShape;
  public Vector3 Center { get { return _center; } set { _center = value; } }
  public Vector3 Extents { get { return _extents; } set { _extents = value; } }
  /// <summary>
  /// Builds a new box on each read, whereas Shape hands back the cached one.
  /// </summary>
  public BC_AABB AABB { get { return new BC_AABB(transform.TransformPoint(_center), BCMathMD.CompMul(_extents, transform.lossyScale)); } }

  public override BC_Shape Shape {
    get {
      return (savedShape == null) ? savedShape = AABB : savedShape;
    }
  }

  public override void ResetShape() {
    if (savedShape != null) {
      savedShape.Update(transform.TransformPoint(_center), BCMathMD.CompMul(_extents, transform.lossyScale));
    }
  }

  public override Bounds Bounds {
    get {
      // Worked out from the transform on each read instead of from the cached shape, so it does
      // not wait for ResetShape.
      return new Bounds(transform.TransformPoint(_center), (BCMathMD.CompMul(_extents, transform.lossyScale))*2f);
    }
  }

  /// <summary>
  /// Draws the twelve edges as two four-corner rings, 0 to 3 and 4 to 7, joined by the verticals
  /// from i to i + 4, shifted by offset; Gizmos lines only show when drawn during gizmo rendering.
  /// </summary>
  public static void DrawAABB(BC_AABB obb, Vector3 offset) {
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
