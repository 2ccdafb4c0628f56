// Part of the engine stand-in: engine physics queries and collision reports. No engine physics is
// rebuilt (the game collides with its own BC_ library), so queries find nothing.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider collider;
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public class Collision
    {
        /// <summary>Stand-in only: a collision report, as the host would send with OnCollisionEnter.</summary>
        public Collision(Collider collider, ContactPoint[] contacts)
        {
            this.collider = collider;
            this.contacts = contacts ?? new ContactPoint[0];
        }

        public Collider collider { get; private set; }

        public ContactPoint[] contacts { get; private set; }

        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }

        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }
}
