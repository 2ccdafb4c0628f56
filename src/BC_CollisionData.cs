using UnityEngine;

/// <summary>
/// One contact between two colliders, seen from myCollider: collider is the other side and normal
/// points from the other side toward myCollider.
/// </summary>
public class BC_CollisionData
{
    public Vector3 normal;
    public BC_Collider collider;
    public BC_Collider myCollider;

    public BC_CollisionData(Vector3 normal, BC_Collider collider, BC_Collider myCollider)
    {
        this.normal = normal;
        this.collider = collider;
        this.myCollider = myCollider;
    }

    /// <summary>
    /// The point of the other collider's shape closest to the centre of myCollider's shape.
    /// </summary>
    public Vector3 point
    {
        get { return collider.Shape.GetClosestPoint(myCollider.Shape.Center); }
    }
}
