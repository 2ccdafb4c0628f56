// Part of the engine stand-in: the engine's colliders, which hold their shapes (the game collides with its
// own BC_ library), the character controller, and physic materials.
using System.Collections.Generic;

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

    /// <summary>
    /// A capsule along the local Y axis (radius 0.5, height 2) that moves by Move. Nothing blocks it, but
    /// moving into a trigger collider sends OnTriggerEnter(Collider) to the trigger's object and to its own.
    /// </summary>
    public class CharacterController : Collider
    {
        readonly HashSet<Collider> touching = new HashSet<Collider>();

        internal override Bounds LocalBounds() { return new Bounds(Vector3.zero, new Vector3(1f, 2f, 1f)); }

        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled)
            {
                Debug.LogError("CharacterController.Move called on inactive controller");
                return CollisionFlags.None;
            }
            transform.position += motion;
            SendTriggerEnters();
            return CollisionFlags.None;
        }

        void SendTriggerEnters()
        {
            Bounds mine = bounds;
            List<Collider> entered = new List<Collider>();
            HashSet<Collider> now = new HashSet<Collider>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (go == gameObject || !go.activeInHierarchy) continue;
                foreach (Collider c in go.GetComponents<Collider>())
                {
                    if (!c.isTrigger || !c.enabled || !c.bounds.Intersects(mine)) continue;
                    now.Add(c);
                    if (!touching.Contains(c)) entered.Add(c);
                }
            }
            touching.Clear();
            touching.UnionWith(now);
            foreach (Collider c in entered)
            {
                if (c == null || this == null) continue;
                c.gameObject.SendMessage("OnTriggerEnter", this, SendMessageOptions.DontRequireReceiver);
                gameObject.SendMessage("OnTriggerEnter", c, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
