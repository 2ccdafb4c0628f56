// Part of the engine stand-in: the engine's colliders, which hold their shapes (the game collides with its
// own BC_ library), the character controller, and physic materials.
namespace UnityEngine
{
    public class PhysicMaterial : Object
    {
        public PhysicMaterial() { }

        public PhysicMaterial(string name) { objectName = name; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public PhysicMaterial sharedMaterial;

        /// <summary>The world-space box around the shape.</summary>
        public Bounds bounds { get { return BoundsMath.Transform(LocalBounds(), transform.localToWorldMatrix); } }

        internal virtual Bounds LocalBounds() { return new Bounds(); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Bounds LocalBounds() { return new Bounds(center, size); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Bounds LocalBounds() { return new Bounds(center, Vector3.one * (2f * radius)); }
    }

    /// <summary>A capsule along the local Y axis.</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        internal override Bounds LocalBounds() { return new Bounds(center, new Vector3(2f * radius, Mathf.Max(height, 2f * radius), 2f * radius)); }
    }

    [System.Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        /// <summary>Moves the transform by the motion; there is nothing to collide with.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled)
            {
                Debug.LogError("CharacterController.Move called on inactive controller");
                return CollisionFlags.None;
            }
            transform.position += motion;
            return CollisionFlags.None;
        }
    }
}
