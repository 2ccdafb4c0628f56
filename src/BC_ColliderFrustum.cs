using UnityEngine;

//
// NOTE: A BC_ColliderFrustum is a collidable object that has a shape BC_Frustum
//  (see BC_Frustum.cs file for explanation of the math/shape).
// A frustum can be defined by a center position, an x, y, and z extent (base), and a scale factor (w) for the top face.
// NOTE: ResetShape() must be called every time the scale is changed on an object for the
//  an object's shape to update its scale to the objects's current scale. Once a shape
//  is created, it is saved, and only can be changed by calling a ResetShape() method.
//
public class BC_ColliderFrustum : BC_Collider
{
    [SerializeField] private Vector3 _center = Vector3.zero;
    /// <summary>
    /// Vector3.one converts with w = 0, so by default the top face shrinks to a point.
    /// </summary>
    [SerializeField] private Vector4 _extents = Vector3.one;

    private BC_Frustum savedShape;

    public Vector3 Center { get { return _center; } set { _center = value; } }
    public Vector4 Extents { get { return _extents; } set { _extents = value; } }

    public BC_Frustum Frustum
    {
        get 
        {
            // x, y and z follow lossyScale per component, while w stays unscaled because it is a
            // ratio of top to base. For (1, 1, 1, 0.5) and scale (2, 2, 4), the shape gets (2, 2,
            // 4, 0.5).
            Vector3 s = transform.lossyScale;
            Vector4 _extents = this._extents;
            _extents.x *= s.x;
            _extents.y *= s.y;
            _extents.z *= s.z;

            return new BC_Frustum(transform.TransformPoint(_center), _extents,
                transform.right, transform.up, transform.forward);
        }
    }

    public override BC_Shape Shape
    {
        get { 
            if (savedShape == null)
            {
                // Created once. Later transform changes reach it only through ResetShape.
                savedShape = Frustum;
            }
            return savedShape; 
        }
    }



    public override void ResetShape()
    {
        if (savedShape != null)
        {
            Vector3 s = transform.lossyScale;
            Vector4 _extents = this._extents;
            _extents.x *= s.x;
            _extents.y *= s.y;
            _extents.z *= s.z;

            savedShape.Update(transform.TransformPoint(_center), _extents, transform.right, transform.up, transform.forward);
        }
    }

    public static void DrawFrustum(BC_Frustum frustum, Vector3 offset)
    {
		// i trails j and starts at 3 so each ring closes, giving 12 lines in all.
		int i = 3;

		for (int j = 0; j < 4; ++j)
		{
			Vector3 vi = frustum.GetCorner(j)     + offset;
			Vector3 wi = frustum.GetCorner(j + 4) + offset;

			Gizmos.DrawLine(vi, frustum.GetCorner(i) + offset);

			Gizmos.DrawLine(wi, frustum.GetCorner(i + 4) + offset);

			Gizmos.DrawLine(vi, wi);

			i = j;
		}
	}
}
