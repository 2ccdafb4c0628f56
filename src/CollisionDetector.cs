/*
 * Gathers collisions from both Unity physics callbacks and BC_Collider events into one
 * CollisionData shape. It raises OnCollided for each one right away. It also double-buffers per
 * frame: HandleCollision marks nextColliding and, when tracking, appends to nextCollisions.
 * LateUpdate then publishes these as IsColliding and the collisions list, and resets the buffers.
 * Readers therefore see the results gathered since the previous LateUpdate.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Detects collisions without forcing the user to write a listener
/// </summary>
public class CollisionDetector : MonoBehaviour, IBC_CollisionEventListener, IBC_CollisionEnterListener, IBC_CollisionStayListener
{
    public struct CollisionData
    {
        public Transform transform;
        public GameObject gameObject;
        public Vector3 normal;
        public Vector3 point;

        public CollisionData(Collision col)
        {
            transform = col.transform;
            gameObject = col.gameObject;
            // Only the first contact is used, so the Collision must carry at least one contact.
            normal = col.contacts[0].normal;
            point = col.contacts[0].point;
        }

        public CollisionData(BC_CollisionData col)
        {
            transform = col.collider.transform;
            gameObject = transform.gameObject;
            normal = col.normal;
            point = col.point;
        }
    }

    public delegate void OnCollisionFunc(CollisionData col);

    bool nextColliding;
    BC_Collider betterCollider;

    List<CollisionData> collisions = new List<CollisionData>();
    List<CollisionData> nextCollisions = new List<CollisionData>();

    public event OnCollisionFunc OnCollided;

    public bool IsColliding
    {
        get; private set;
    }

    public bool TrackCollisions
    {
        get; set;
    }

    void IBC_CollisionEnterListener.OnCollisionEnter(BC_CollisionData data)
    {
        HandleCollision(new CollisionData(data));
    }

    void IBC_CollisionStayListener.OnCollisionStay(BC_CollisionData data)
    {
        HandleCollision(new CollisionData(data));
    }

    /// <summary>
    /// Adds a detector component, or gets the one that already exists
    /// </summary>
    /// <returns>The detector</returns>
    /// <param name="go">Game object.</param>
    public static CollisionDetector GetOrAdd(GameObject go, bool trackCollisions = false)
    {
        var ret = go.GetComponent<CollisionDetector>();

        if(ret == null)
        {
            ret = go.AddComponent<CollisionDetector>();
        }

        // The flag is OR-ed, so once any caller asks for tracking, it stays on for every caller.
        ret.TrackCollisions |= trackCollisions;

        return ret;
    }

    public List<CollisionData> GetCollisions()
    {
        // This returns the live list, which LateUpdate swaps out and then clears on the following
        // frame, so callers should copy anything they need to keep.
        return collisions;
    }

    void Awake()
    {
        betterCollider = GetComponent<BC_Collider>();
    }

    /// <summary>
    /// Resetting on enable keeps collisions from before a disable from being reported. The
    /// registration result replaces the collider found in Awake.
    /// </summary>
    void OnEnable()
    {
        IsColliding = false;
        nextColliding = false;
        collisions.Clear();
        nextCollisions.Clear();
        betterCollider = PhysicsUtility.RegisterColliderEvents(gameObject, this);
    }
    
    void OnDisable()
    {
        PhysicsUtility.UnregisterColliderEvents(betterCollider, this);
    }

    void HandleCollision(CollisionData c)
    {
        nextColliding = true;
        if (OnCollided != null)
            OnCollided(c);
        if (TrackCollisions)
        {
            nextCollisions.Add(c);
        }
    }

    void OnCollisionEnter(Collision col)
    {
        HandleCollision(new CollisionData(col));
    }

    void OnCollisionStay(Collision col)
    {
        HandleCollision(new CollisionData(col));
    }

    void LateUpdate()
    {
        IsColliding = nextColliding;

        nextColliding = false;

        if (TrackCollisions)
        {
            // Swapping the two lists avoids allocating a new one each frame. The old list becomes
            // the next buffer and is emptied.
            Utility.Swap(ref collisions, ref nextCollisions);

            nextCollisions.Clear();
        }
    }
}
