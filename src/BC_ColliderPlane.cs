/*
 * Turns a transform into a finite rectangle whose normal is the transform's up axis, spanned by
 * its right and forward axes, with half-sizes scaled by lossyScale x and z. Shape caches one
 * instance lazily and ResetShape moves it in place.
 */
using UnityEngine;

/// <summary>
/// Plane collider.
/// </summary>
public class BC_ColliderPlane : BC_Collider {
  private BC_Plane savedShape;
  [SerializeField]
  private Vector3 _center = Vector3.zero;
  [SerializeField]
  private Vector2 _extents = Vector3.one * 0.5f;

  public BC_Plane Plane {
    get {
      return new BC_Plane(transform.TransformPoint(_center), transform.up, transform.right, transform.forward, BC_Utils.Math.CompMul(_extents, new Vector2(transform.lossyScale.x, transform.lossyScale.z)));
    }
  }
  public override BC_Shape Shape {
    get {
      if(savedShape == null) {
        savedShape = Plane;
      }
      return savedShape;
    }
  }
  public override void ResetShape() {
    if(savedShape != null){
      savedShape.Update(transform.TransformPoint(_center), transform.up, transform.right, transform.forward, BC_Utils.Math.CompMul(_extents, new Vector2(transform.lossyScale.x, transform.lossyScale.z)));
    }
  }
  
  public static void DrawPlane(BC_Plane plane, Vector3 offset) {
    // prev starts at 3, so the first line closes the loop from corner 0 back to corner 3.
    int prev = 3;
    for (int i = 0; i < 4; i++) {
      Gizmos.DrawLine(plane.GetCorner(i) + offset, plane.GetCorner(prev) + offset);
      prev = i;
    }
  }
}
