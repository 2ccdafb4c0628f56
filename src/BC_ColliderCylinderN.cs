using UnityEngine;


//
// NOTE: A BC_ColliderCylinderN is a collidable object that has a shape BC_CylinderN
//  (see BC_CylinderN.cs file for explanation of the math/shape).
// A cylinder can be defined by a number of vertices, a center, and extents in two directions 
//  (y being the main axis, and x being the radius of the outside of the circular cross-
//  section (the extents in the Z direction will be the exact same as in the X direction when
//  the shape is updated.
// The only thing that may be unclear in this class is the savedShape, which is a private
//  BC_CylinderN object that is updated when the object moves in a game, and is also used
//  to calculate certain properties in the class without needing to reconstruct a cylinder
//  shape every time (garbage collection is extremely expensive in Unity, so doing as little
//  news and disposes as possible each loop is the best thing we can do for optimization).
// NOTE: ResetShape() must be called every time the scale is changed on an object for the
//  an object's shape to update its qualities to the objects's current state. Once a shape
//  is created, it is saved, and only can be changed by calling a ResetShape() method.
// NOTE: N is at least 4, and odd values are rounded up to the next even number.
// NOTE: N=4 represents a square.
// NOTE: N=6 represents a hexagon.
// NOTE: N=8 represents an octagon.
//
public class BC_ColliderCylinderN : BC_Collider
{
    /// <summary>
    /// Rounded in the BC_CylinderN constructor: values below 4 act as 4, and odd values act as the
    /// next even number.
    /// </summary>
    [SerializeField] private int _n = 4;

    [SerializeField] private Vector3 _center = Vector3.zero;
    [SerializeField] private Vector2 _extents = Vector2.one;

    private BC_CylinderN savedShape;

    public Vector3 Center { get { return _center; } set { _center = value; } }
    public Vector2 Extents { get { return _extents; } set { _extents = value; } }

    public BC_CylinderN Cylinder
    {
        get
        {
            // Builds a new shape, with fresh direction arrays, on every read. The radius follows
            // the X scale and the half height the Y scale, and the Z scale is dropped by the
            // Vector2 cast.
            return new BC_CylinderN(_n, transform.TransformPoint(_center),
                (Vector2)BC_Utils.Math.CompMul(_extents, transform.lossyScale), transform.right, transform.up, transform.forward);
        }
    }

    public override BC_Shape Shape
    {
        get
        {
            // Created once. Update keeps the vertex count, so changing _n afterwards leaves the
            // saved shape's side count unchanged.
            if (savedShape == null)
            {
                savedShape = Cylinder;
            }
            return savedShape;
        }
    }

    public override Bounds Bounds
    {
        get
        {
            if (savedShape == null)
            {
                savedShape = Cylinder;
            }
            else
            {
                // Reading Bounds first refreshes the saved shape to the current transform.
                ResetShape();
            }
            return savedShape.Bounds;
        }
    }

    public override void ResetShape()
    {
        // Does nothing until the shape has been created.
        if (savedShape != null)
        {
            savedShape.Update(transform.TransformPoint(_center), 
                (Vector2)BC_Utils.Math.CompMul(_extents, transform.lossyScale), transform.right, transform.up, transform.forward);
        }
    }


    public static void DrawCylinder(BC_CylinderN cyl, Vector3 offset)
    {
        // NumCorners is 2N, so half is N, the size of one ring. i starts at N − 1 so the first
        // pass closes the ring.
        int half = cyl.NumCorners >> 1;

		int i = half - 1;

		for (int j = 0; j < half; ++j)
		{
			Vector3 vi = cyl.GetCorner(j)      + offset;
			Vector3 wi = cyl.GetCorner(j+half) + offset;

			Gizmos.DrawLine(vi, cyl.GetCorner(i)      + offset);

			Gizmos.DrawLine(wi, cyl.GetCorner(i+half) + offset);

			Gizmos.DrawLine(vi, wi);

			i = j;
		}
	}
}
