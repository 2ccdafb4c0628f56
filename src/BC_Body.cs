/*
 * Tracks a moving body's mass, velocity and swept bounds, and turns the contacts reported to it
 * each step into enter, stay and exit events. Colliders found under the body register in its own
 * local holder, while the body itself registers in the shared holder while enabled. During a step,
 * contacts are pushed into the new lists through PushNewCollision and PushNewTrigger. SendEvents
 * then compares them with the pairs remembered from earlier steps, fires events to both sides,
 * forgets pairs that ended and empties the new lists. MoveBounds reflects collider bounds at the
 * moment MoveDist was last set.
 */
using System.Collections.Generic;

using UnityEngine;
using BC_Utils;

public class BC_Body : MonoBehaviour
{
#region Fields
    [SerializeField]
    private float _mass = 1.0f;
    [SerializeField]
    private bool _useGravity = false;

    [SerializeField]
    private Vector3 _velocity = Vector3.zero;

	/// <summary>
	/// Swept box covering the static bounds at the start and the end of the current move; only the
	/// MoveDist setter writes it, so it keeps its old value if colliders move without MoveDist
	/// being set again.
	/// </summary>
	private Bounds moveBounds;

    // dynamic trigger events - this should be useful for input
    [SerializeField]
    private bool _sendDynTriggers = false;

    // local holder - this is single-body holder for optimization reasons
    private BC_ColliderHolder localHolder = new BC_ColliderHolder(true);

    // this is inexpensive reference to holder - used only for added/removed
    private BC_ColliderHolder savedHolder;

	/// <summary>
	/// Displacement planned for the current step; read and written through MoveDist, whose setter
	/// also rebuilds moveBounds.
	/// </summary>
	private Vector3 moveDist;
	/// <summary>
	/// Backing flag for HasCollision; clearing it through the property also resets every collider
	/// and trigger shape.
	/// </summary>
	private bool bHasCollision = false;

    /// <summary>
    /// Shared holder, fetched from BC_ColliderHolder.Instance on first use and cached; OnEnable is
    /// that first use, and OnDisable reads the cached field so a body is removed only after it was
    /// added.
    /// </summary>
    private BC_ColliderHolder Holder
    {
        get
        {
            if (savedHolder == null)
            {
                savedHolder = BC_ColliderHolder.Instance;
            }
                
            return savedHolder;
        }
    }

    // dynamic trigger events
    private List<BC_CollisionData> oldColliders = new List<BC_CollisionData>(4);
    /// <summary>
    /// Contacts pushed during the current step; SendEvents matches them against oldColliders by
    /// collider pair and clears this list when done.
    /// </summary>
    private List<BC_CollisionData> newCollisions = new List<BC_CollisionData>(4);

    /// <summary>
    /// Trigger pairs that were touching as of the last SendEvents; kept across steps so Enter fires
    /// once per pair and Exit fires when the pair stops being pushed.
    /// </summary>
    private List<BC_TriggerData> oldTriggers = new List<BC_TriggerData>(4);
    private List<BC_TriggerData> newTriggers = new List<BC_TriggerData>(4);
#endregion

#region Properties
    public bool UseGravity
    {
        get
        {
            return _useGravity;
        }
        set
        {
            _useGravity = value;
        }
    }

    public float Mass
    {
        get
        {
            // Infinite raw mass reads as 1e10, a large finite value, so arithmetic on Mass stays
            // finite; RawMass returns the stored value unchanged.
            return float.IsInfinity(_mass) ? 1e10f : _mass;
        }
        set
        {
            _mass = value;
        }
    }
    
    public float RawMass
    {
        get
        {
            return _mass;
        }
        set
        {
            _mass = value;
        }
    }

    public float InvMass
    {
        // The 1e-5 offset keeps zero mass from dividing by zero: mass 0 gives 1e5, mass 1 gives
        // about 0.99999, and infinite mass gives exactly 0.
        get
        {
            // inf mass reduces to zero inv mass
            return float.IsInfinity(_mass) ? 0.0f : 1.0f / (1e-5f + _mass);
        }
    }

    public bool SendDynTriggers
    {
        get { return _sendDynTriggers; }
    }

    /// <summary>
    /// Per-body holder in which colliders under this body's transform register instead of the
    /// shared instance; GetColliders and GetTriggers read its dynamic lists.
    /// </summary>
    public BC_ColliderHolder ColliderHolder
    {
        get { return localHolder; }
    }

    public List<BC_Collider> GetColliders()
    {
        return localHolder.GetDynamicColliders();
    }

    public List<BC_Collider> GetTriggers()
    {
        return localHolder.GetDynamicTriggers();
    }

    // Velocity
    public Vector3 Velocity
    {
        get
        {
            return _velocity;
        }
        set
        {
            _velocity = value;
        }
    }

    // MoveDist
    // we update move bounds
    public Vector3 MoveDist
    {
        get
        {
            return moveDist;
        }
        set
        {
            moveDist = value;
            // update move bounds
            moveBounds = StaticBounds;
            // Grow the static box to cover both ends of the move: bounds centred at the origin
            // with size (1,1,1) and a move of (2,0,0) give centre (1,0,0) and size (3,1,1),
            // spanning x from -0.5 to 2.5.
            moveBounds.center += value * 0.5f;
            moveBounds.size += Math.AbsVec(value);
        }
    }

    public bool HasCollision
    {
        get
        {
            return bHasCollision;
        }
        set
        {
            bHasCollision = value;

            // we reset all
            if (!bHasCollision)
            {
                // Clearing the flag resets the shape of every dynamic collider and trigger in the
                // local holder; setting it to true resets nothing.
                List<BC_Collider> colls = GetColliders();
                for (int i = colls.Count - 1; i >= 0; --i)
                {
                    colls[i].ResetShape();
                }

                List<BC_Collider> trigs = GetTriggers();
                for (int i = trigs.Count - 1; i >= 0; --i)
                {
                    trigs[i].ResetShape();
                }
            }            
        }
    }

	public BC_Collider IgnoreColl
	{
		get;
		set;
	}

    // static bounds
    public Bounds StaticBounds
    {
        get
        {
			Bounds result;
			// fill up data
			List<BC_Collider> colliders = GetColliders();
			// Union of all collider bounds: index 0 seeds the result and the loop stops above 0 so
			// that box is not encapsulated a second time.
			if (colliders.Count > 0)
			{
				result = colliders[0].Bounds;
				for (int i = colliders.Count - 1; i > 0; --i)
				{
					result.Encapsulate(colliders[i].Bounds);
				}
			}
            else
			{
				// With no colliders only the first trigger's bounds are used, not the union of all
				// triggers; with neither, the result is a zero-size box at the transform's
				// position.
				List<BC_Collider> triggers = GetTriggers();
				if (triggers.Count > 0)
				{
					result = triggers[0].Bounds;
				}
				else
				{
					result = new Bounds(transform.position, Vector3.zero);
				}				
			}

            return result;
        }
    }

    // move bounds - updated at MoveDist set
    public Bounds MoveBounds
    {
        get { return moveBounds; }
    }
#endregion

#region ColliderHolder Methods
    //  holders
    private void OnEnable()
    {
        // Register with the shared holder, then zero motion; setting MoveDist to zero also
        // rebuilds moveBounds as the plain static bounds.
        Holder.AddBody(this);

        // zero motion
        MoveDist = Vector3.zero;
        Velocity = Vector3.zero;
    }

    private void OnDisable()
    {
		if (savedHolder != null)
		{
            savedHolder.RemoveBody(this);
		}

        // Emptying the new lists before SendEvents makes every remembered pair look absent, so
        // each still-active side receives Exit and both old lists end up empty.
        newCollisions.Clear();
        newTriggers.Clear();

        if (oldColliders.Count > 0 || oldTriggers.Count > 0)
        {
            SendEvents();
        }
    }
#endregion

#region IBC_CollisionEventListener body implementation
    /// <summary>
    /// Queues a contact for the next SendEvents; pushing the same pair twice in one step keeps both
    /// entries.
    /// </summary>
    public void PushNewCollision(BC_CollisionData data)
    {
        newCollisions.Add(data);
    }

    /// <summary>
    /// Matches on the other collider only, whichever of this body's colliders touched it; searches
    /// from the end.
    /// </summary>
    public bool HasNewTrigger(BC_Collider col)
    {
        int size = newTriggers.Count;
        for (int i = size - 1; i >= 0; --i)
        {
            BC_TriggerData trig = newTriggers[i];
            if (trig.collider == col)
            {
                return true;
            }
        }

        return false;
    }

    public void PushNewTrigger(BC_TriggerData data)
    {
        newTriggers.Add(data);
    }

    // contains
    private static bool ContainsCol(List<BC_CollisionData> list, BC_CollisionData col)
    {
        // Two entries are the same pair when both the other collider and this body's own collider
        // match; the normal plays no part.
        int size = list.Count;
        for (int i = size - 1; i >= 0; --i)
        {
            BC_CollisionData col2 = list[i];
            if ((col2.collider == col.collider) && (col2.myCollider == col.myCollider))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same pair match as ContainsCol but returns the position, or -1 when the pair is absent.
    /// </summary>
    private static int CollisionIndexOf(List<BC_CollisionData> list, BC_CollisionData col)
    {
        for (int i = list.Count - 1; i >= 0; --i)
        {
            BC_CollisionData col2 = list[i];
            if ((col2.collider == col.collider) && (col2.myCollider == col.myCollider))
            {
                return i;
            }
        }

        return -1;
    }

    private static bool ContainsTrig(List<BC_TriggerData> list, BC_TriggerData col)
    {
        int size = list.Count;
        for (int i = size - 1; i >= 0; --i)
        {
            BC_TriggerData col2 = list[i];
            if ((col2.collider == col.collider) && (col2.myCollider == col.myCollider))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Must run after every contact of the step has been pushed. Collisions are handled before
    /// triggers, and within each the enter/stay pass runs before the exit pass, so a pair seen this
    /// step never receives Exit.
    /// </summary>
    public void SendEvents()
    {
        // Local aliases of the fields, not copies; adding to oldCols adds to oldColliders.
        List<BC_CollisionData> newCols = newCollisions;
        List<BC_CollisionData> oldCols = oldColliders;

        List<BC_TriggerData> newTriggs = newTriggers;
        List<BC_TriggerData> oldTriggs = oldTriggers;

        // first loop - handle collision enters/stays
        for (int i = 0; i < newCols.Count; ++i)
        {
            BC_CollisionData newData = newCollisions[i];

            // Contacts whose other collider was destroyed, disabled or deactivated since being
            // pushed produce no event and are not remembered.
            if (BC_Collider.NullOrInactive(newData.collider))
            {
                continue;
            }

            // inverse data
            BC_CollisionData inverseData = new BC_CollisionData(-newData.normal, newData.myCollider, newData.collider);
            // mode is stay unless it is a new collision
            int oldIndex = CollisionIndexOf(oldCols, newData);
            // there is collision
            BC_Collider.EventMode mode = BC_Collider.EventMode.Stay;

            // enter
            if (oldIndex == -1)
            {
                mode = BC_Collider.EventMode.Enter;
                // Appended at once, so a pair pushed twice in one step gets Enter for the first
                // entry and Stay for the second.
                oldCols.Add(newData);
            }

            // from body -> collider, normal is inverted on the collider<->body level
            if (newData.collider.Body == null)
            {
                // Only a bodyless collider is told directly, with the normal negated; a collider
                // under another body is left to that body's own SendEvents.
                newData.collider.SendCollisionEvent(inverseData, mode);
            }
            if (!BC_Collider.NullOrInactive(newData.myCollider))
            {
                newData.myCollider.SendCollisionEvent(newData, mode);
            }
        }

        // second loop - handle collision exits
        for (int i = oldCols.Count - 1; i >= 0; --i)
        {
            // Iterates backward because ended pairs are removed with RemoveAt during the loop.
            BC_CollisionData oldData = oldCols[i];

            // exit - collider is null / inactive or no longer colliding
            if (BC_Collider.NullOrInactive(oldData.collider) || !ContainsCol(newCols, oldData))
            {
                // exit event: sender collider is not null, so moving it from body -> collider will not trigger null body -> my collider anyway
                if (!BC_Collider.NullOrInactive(oldData.myCollider))
                {
                    oldData.myCollider.SendCollisionEvent(oldData, BC_Collider.EventMode.Exit);
                }

                // from body -> collider, normal is inverted on the collider<->body level
				if (oldData.collider != null && oldData.collider.Body == null && oldData.collider.ConsumeEvents)
                {					
                    // The other side hears Exit only while it is bodyless and still enabled and
                    // active in the hierarchy.
                    BC_CollisionData inverseOldData = new BC_CollisionData(-oldData.normal, oldData.myCollider, oldData.collider);
                    oldData.collider.SendCollisionEvent(inverseOldData, BC_Collider.EventMode.Exit);
                }

                // remove
                oldCols.RemoveAt(i);
            }
        }
        // Cleared so the next step starts empty; oldColliders now holds exactly the active pairs
        // seen this step.
        newCols.Clear();

        // first loop - handle trigger enters/stays
        for (int i = 0; i < newTriggs.Count; ++i)
        {
            BC_TriggerData newData = newTriggers[i];

            if (BC_Collider.NullOrInactive(newData.collider))
            {
                continue;
            }

            // inverse data
            BC_TriggerData inverseData = new BC_TriggerData(newData.myCollider, newData.collider);
            // mode is stay unless it is a new trigger
            BC_Collider.EventMode mode = BC_Collider.EventMode.Stay;

            // enter
            if (!ContainsTrig(oldTriggs, newData))
            {
                mode = BC_Collider.EventMode.Enter;
                oldTriggs.Add(newData);
            }

            // from body -> collider, normal is inverted on the collider<->body level
            if (newData.collider.Body == null)
            {
                newData.collider.SendTriggerEvent(inverseData, mode);
            }
            if (!BC_Collider.NullOrInactive(newData.myCollider))
            {
                newData.myCollider.SendTriggerEvent(newData, mode);
            }
        }

        // second loop - handle trigger exits
        for (int i = oldTriggs.Count - 1; i >= 0; --i)
        {
            // Unlike collisions, a trigger pair also ends when this body's own collider becomes
            // null or inactive.
            BC_TriggerData oldData = oldTriggs[i];

            // exit - collider is null / inactive or no longer touching
            if (BC_Collider.NullOrInactive(oldData.collider) || !ContainsTrig(newTriggs, oldData) || BC_Collider.NullOrInactive(oldData.myCollider))
            {
                // exit event: sender collider is not null, so moving it from body -> collider will not trigger null body -> my collider anyway
                if (!BC_Collider.NullOrInactive(oldData.myCollider))
                {
                    oldData.myCollider.SendTriggerEvent(oldData, BC_Collider.EventMode.Exit);
                }

                // from body -> collider, normal is inverted on the collider<->body level
                if (!BC_Collider.NullOrInactive(oldData.collider) && oldData.collider.Body == null)
                {
                    BC_TriggerData inverseOldData = new BC_TriggerData(oldData.myCollider, oldData.collider);
                    oldData.collider.SendTriggerEvent(inverseOldData, BC_Collider.EventMode.Exit);
                }

                // remove
                oldTriggs.RemoveAt(i);
            }
        }
        // Cleared for the next step, leaving oldTriggers with the trigger pairs still touching.
        newTriggs.Clear();
    }
#endregion
}
