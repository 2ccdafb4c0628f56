/*
 * Places a single point at the world position of the local center offset; Shape caches it on first
 * read and ResetShape moves that instance in place, doing nothing before then.
 */
using UnityEngine;

/// <summary>
/// Point collider.
/// </summary>
public class BC_ColliderPoint : BC_Collider {
  private BC_Point savedShape;
  [SerializeField]
  private Vector3 _center = Vector3.zero;

  public BC_Point Point {
    get {
      return new BC_Point(transform.TransformPoint(_center));
    }
  }
  public override BC_Shape Shape {
    get {
      if (savedShape == null) {
        savedShape = Point;
      }
      return savedShape;
    }
  }
  public override void ResetShape() {
    if (savedShape != null) {
      savedShape.Update(transform.TransformPoint(_center));
    }
  }
  
  public static void DrawPoint(BC_Point point, Vector3 offset) {
    // A fixed-radius sphere marks the point, since it has no size to draw.
    Gizmos.DrawSphere(point.P + offset, 0.05f);
  }
}
