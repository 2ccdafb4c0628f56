using UnityEngine;

//
// NOTE: A BC_ColliderCylinder8 is a collidable object that has a shape BC_Cylinder8
//  (see BC_Cylinder8.cs file for explanation of the math/shape).
// A cylinder can be defined by a center, and extents in two directions (y being the main
//  axis, and x being the radius of the outside of the circular cross-section (the extents
//  in the Z direction will be the exact same as in the X direction when the shape is updated.
// The only thing that may be unclear in this class is the savedShape, which is a private
//  BC_Cylinder8 object that is updated when the object moves in a game, and is also used
//  to calculate certain properties in the class without needing to reconstruct a cylinder
//  shape every time (garbage collection is extremely expensive in Unity, so doing as little
//  news and disposes as possible each loop is the best thing we can do for optimization).
// NOTE: ResetShape() must be called every time the scale is changed on an object for the
//  an object's shape to update its qualities to the objects's current state. Once a shape
//  is created, it is saved, and only can be changed by calling a ResetShape() method.
//
public class BC_ColliderCylinder8 : BC_Collider
{
    [SerializeField] private Vector3 _center = Vector3.zero;
    [SerializeField] private Vector2 _extents = Vector2.one;

    private BC_Cylinder8 savedShape;

    public Vector3 Center { get { return _center; } set { _center = value; } }
    public Vector2 Extents { get { return _extents; } set { _extents = value; } }

    public BC_Cylinder8 Cylinder
    {
        // Builds a new shape on every read. Only x and y of the scaled extents are kept, so the
        // radius follows the X scale, the half height follows the Y scale, and the Z scale never
        // reaches the shape. For extents (1, 2) and scale (2, 3, 5), the shape gets (2, 6).
        get { return new BC_Cylinder8(transform.TransformPoint(_center), (Vector2)BC_Utils.Math.CompMul(_extents, transform.lossyScale), transform.right, transform.up, transform.forward); }
    }

    public override BC_Shape Shape
    {
        get
        {
            // Created once and then reused. Later transform changes reach it only through
            // ResetShape or a Bounds read.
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
            savedShape.Update(transform.TransformPoint(_center), (Vector2)BC_Utils.Math.CompMul(_extents, transform.lossyScale), transform.right, transform.up, transform.forward);
        }
    }


    public static void DrawCylinder(BC_Cylinder8 cyl, Vector3 offset)
    {
		// i trails j by one and starts at 7, so the first pass closes the ring between corners 0
		// and 7. Each pass draws one bottom edge, one top edge and one vertical edge, 24 lines in
		// all.
		int i = 7;

		for (int j = 0; j < 8; ++j)
		{
			Vector3 vi = cyl.GetCorner(j)     + offset;
			Vector3 wi = cyl.GetCorner(j + 8) + offset;

			Gizmos.DrawLine(vi, cyl.GetCorner(i) + offset);

			Gizmos.DrawLine(wi, cyl.GetCorner(i + 8) + offset);

			Gizmos.DrawLine(vi, wi);

			i = j;
		}
	}
}
