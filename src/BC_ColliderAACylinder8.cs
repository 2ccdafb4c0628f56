/*
 * Builds a world-space BC_Cylinder8 from a serialized local center and a two-component extents,
 * scaled by the transform's lossy scale and always given the world right, up and forward axes, so
 * the cylinder never turns with the object. Shape caches the first cylinder built, and ResetShape
 * updates that cache in place.
 */
using UnityEngine;

using BCMathMD = BC_Utils.Math;

public class BC_ColliderAACylinder8 : BC_Collider {
  [SerializeField]
  private Vector3 _center = Vector3.zero;
  [SerializeField]
  private Vector2 _extents = Vector2.one;
  private BC_Cylinder8 savedShape;

  public Vector3 Center { get { return _center; } set { _center = value; } }
  public Vector2 Extents { get { return _extents; } set { _extents = value; } }
  public BC_Cylinder8 Cylinder { get { return new BC_Cylinder8(transform.TransformPoint(_center),
                                                               BCMathMD.CompMul(_extents, transform.lossyScale),
                                                               Vector3.right, Vector3.up, Vector3.forward); } }

  public override BC_Shape Shape {
    get {
      return (savedShape == null) ? savedShape = Cylinder : savedShape;
    }
  }

  public override Bounds Bounds {
    get {
      // Unlike Shape, reading Bounds refreshes the cached cylinder from the transform first, so it
      // also brings Shape up to date; the first read builds the cache instead.
      if (savedShape == null) { savedShape = Cylinder; } else { ResetShape(); }
      return savedShape.Bounds;
    }
  }

  public override void ResetShape() {
    if (savedShape != null) {
      savedShape.Update(transform.TransformPoint(_center),
                        BCMathMD.CompMul(_extents, transform.lossyScale),
                        Vector3.right, Vector3.up, Vector3.forward);
    }
  }
}
