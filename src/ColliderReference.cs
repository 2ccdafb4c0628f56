/*
 * Describes one collider shape (box, cylinder, sphere or axis-aligned box) with size, center,
 * radius, trigger and material settings, and adds matching collider components to a given
 * GameObject on request. SolidifyReference chooses between Unity's built-in colliders, when
 * _forceUnity is set, and the BC_ collider family. _size holds full dimensions, and the BC_
 * colliders take half of it as extents. Mass for a BC_ collider comes from a BC_Body on this
 * reference's own object.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Level/Collider ref")]
[ExecuteInEditMode]
public class ColliderReference : MonoBehaviour
{

    /// <summary>
    /// On the Unity path, AABB is built exactly like Box as a BoxCollider.
    /// </summary>
    public enum Mode
    {
        Box = 0,
        Cylinder = 1,
        Sphere = 2,
        AABB = 3
    }


    [SerializeField]
    private Mode _mode;
    [SerializeField]
    private bool _isTrigger;
    [SerializeField]
    private PhysicMaterial _physMat;
    [SerializeField]
    private BC_Material _bcPhysMat;
    [SerializeField]
    private BC_SharedColliderData _bcColData;
    /// <summary>
    /// When set, only _physMat and the shape settings are used; _bcPhysMat, _bcColData and
    /// _isStatic are ignored.
    /// </summary>
    [SerializeField]
    private bool _forceUnity;

    /// <summary>
    /// Full box dimensions; cylinders use only y, as capsule height or doubled half-height.
    /// </summary>
    [SerializeField]
    private Vector3 _size = Vector3.one;
    [SerializeField]
    private Vector3 _center = Vector3.zero;

    [SerializeField]
    private float _radius = 0.5f;

    [SerializeField]
    private bool _isStatic = true;


    public bool IsTrigger
    {
        get
        {
            return _isTrigger;
        }
        set
        {
            _isTrigger = value;
        }
    }



    /// <summary>
    /// A Cylinder becomes a CapsuleCollider of height _size.y, so its ends are rounded rather than
    /// flat.
    /// </summary>
    private void SolidifyUnity(GameObject forObject)
    {
        if (_mode == Mode.Box || _mode == Mode.AABB)
        {
            var col = forObject.AddComponent<BoxCollider>();
            col.center = _center;
            col.size = _size;
            col.isTrigger = _isTrigger;
            col.sharedMaterial = _physMat;
        }
        else if (_mode == Mode.Cylinder)
        {
            var col = forObject.AddComponent<CapsuleCollider>();
            col.center = _center;
            col.radius = _radius;
            col.height = _size.y;
            col.isTrigger = _isTrigger;
            col.sharedMaterial = _physMat;
        }
        else if (_mode == Mode.Sphere)
        {
            var col = forObject.AddComponent<SphereCollider>();
            col.center = _center;
            col.radius = _radius;
            col.isTrigger = _isTrigger;
            col.sharedMaterial = _physMat;
        }
    }

    /// <summary>
    /// Example: _size (2,4,2) and _radius 0.5 give box extents (1,2,1) and cylinder extents
    /// (0.5,2), the cylinder's second value being half its height.
    /// </summary>
    private BC_Collider SolidifyBC(GameObject forObject)
    {
        BC_Collider result = null;

        if (_mode == Mode.Box)
        {
            var col = forObject.AddComponent<BC_ColliderOBB>();
            col.Center = _center;
            col.Extents = _size * 0.5f;
            result = col;
        }
        else if (_mode == Mode.Cylinder)
        {
            var col = forObject.AddComponent<BC_ColliderCylinder8>();
            col.Center = _center;
            col.Extents = new Vector2(_radius,_size.y*0.5f);
            result = col;
        }
        else if (_mode == Mode.Sphere)
        {
            var col = forObject.AddComponent<BC_ColliderSphere>();
            col.Center = _center;
            col.Radius = _radius;
            result = col;
        }
        else if (_mode == Mode.AABB)
        {
            var col = forObject.AddComponent<BC_ColliderAABB>();
            col.Center = _center;
            col.Extents = _size * 0.5f;
            result = col;
        }

        if (result != null)
        {
            result.Material = _bcPhysMat;
            result.SharedData = _bcColData;
            result.IsTrigger = _isTrigger;
            result.IsStatic = _isStatic;
            // GetComponent runs on this component, so the BC_Body is looked up on the reference's
            // object rather than on forObject.
            var body = GetComponent<BC_Body>();
            if (body != null)
            {
                result.Mass = body.Mass;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns null on the Unity path, so a null result does not mean nothing was added.
    /// </summary>
    public BC_Collider SolidifyReference(GameObject forObject)
    {
        
        if (_forceUnity)
        {
            SolidifyUnity(forObject);
            return null;
        }
        else
        {
            return SolidifyBC(forObject);
        }
    }
}
