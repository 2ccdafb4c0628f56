/*
 * Base for shape colliders: holds mass, material, layer masks and static and trigger flags,
 * registers with a holder while enabled, and relays enter, stay and exit events to its listeners.
 * The holder is resolved on first enable: the shared instance when forced global, otherwise the
 * local holder of the nearest BC_Body in the parents, or the shared instance if there is none.
 * Changing IsStatic or IsTrigger, or calling ForceRefresh, removes the collider from that holder
 * and adds it back while it is active. Subclasses supply Shape and ResetShape, on which Bounds and
 * FreshShape are built.
 */
using UnityEngine;
using BC_Utils;

public abstract class BC_Collider : MonoBehaviour
{
#region Fields
    [SerializeField]
    private BC_Material _material;
    [SerializeField]
    private BC_SharedColliderData _sharedData;

    // masses
    [SerializeField]
    private float _mass = 1.0f;

    [SerializeField]
	private UnityEngine.LayerMask _collidesWith;
	/// <summary>
	/// Extra layer bits merged into LayerMask along with the shared data's add mask.
	/// </summary>
	[SerializeField]
	private UnityEngine.LayerMask _addLayerMask = new UnityEngine.LayerMask();    
    
    [SerializeField]
    private bool _isTrigger;
    
    [SerializeField]
    private bool _isStatic;
    
    [SerializeField]
    private bool _dynTriggerEvents;
    
    // forceGlobal => do not seek BC_Body under parents
    [SerializeField]
    private bool _forceGlobal;
    
    private int savedLayer; // final layer mask
    private int savedAddLayer; // final add-layer mask
    private BC_ColliderHolder savedHolder;
    private BC_Body savedBody;
    private IBC_CollisionCheck collisionChecker;
    /// <summary>
    /// Marks that the parent search for Body already ran, so a collider with no body does not
    /// search again on every access.
    /// </summary>
    private bool checkedSaved;
    
    // collider events
    private BC_CollisionEventHolder events = new BC_CollisionEventHolder();
#endregion

    public enum EventMode
    {
        Enter,
        Stay,
        Exit
    }

#region Properties
    public BC_Body Body
    {
        get
        {
            // The search runs at most once per collider: a body added to the parents later is not
            // picked up, and a forced-global collider keeps a null Body.
            if ((savedBody == null) && !checkedSaved)
            {
                checkedSaved = true;

                if (!_forceGlobal)
                {
                    savedBody = BC_Utils.Transforms.FindInParents<BC_Body>(transform);
                }
            }

            return savedBody;
        }
    }
    
    private BC_ColliderHolder Holder
    {
        get
        {
            if (savedHolder == null)
            {
                if (_forceGlobal)
                {
                    savedHolder = BC_ColliderHolder.Instance;
                }
                else
                {                
                    // A collider under a BC_Body registers in that body's local holder, otherwise
                    // in the shared instance; the choice is cached on first use.
                    BC_Body body = BC_Utils.Transforms.FindInParents<BC_Body>(transform);
                    
                    // great -> verlet body has collider holder
                    if (body != null)
                    {
                        savedHolder = body.ColliderHolder;
                    }
                    else
                    {
                        savedHolder = BC_ColliderHolder.Instance;
                    }
                }
            }
            
            return savedHolder;
        }
    }
        
    // C/D material
    public BC_Material Material
    {
        get
        {
            // Falls back to BC_Data.Instance.DefaultMaterial when no material is assigned.
            return (_material == null) ?
                BC_Data.Instance.DefaultMaterial :
                _material;
        }
        set
        {
            _material = value;
        }
    }

    // shared C/D material
    public BC_SharedColliderData SharedData
    {
        get
        {
            return _sharedData;
        }
        set
        {
            // Layer masks are recomputed right away because they merge in the shared data's masks.
            _sharedData = value;
            UpdateLayers();
        }
    }        
    
    // static mass -> returns 1e10
    public float Mass
    {
        get
        {
            // A static collider reports 1e10 whatever its stored mass; an infinite stored mass
            // maps to the same value.
            if (_isStatic)
            {
                return 1e10f;
            }

            return float.IsInfinity(_mass) ? 1e10f : _mass;
        }
        set
        {
            _mass = value;
        }
    }

    public bool InfiniteMass
    {
        get
        {
            // Any mass above 1e9 counts as infinite, so a finite raw mass such as 2e9 also
            // qualifies; static colliders always do because Mass returns 1e10 for them.
            return Mass > 1e9f;
        }
    }

    public bool StaticOrInfMass
    {
        get
        {
            return _isStatic || InfiniteMass;
        }
    }

    // mass inversed
    public float InvMass
    {
        get
        {
            // Zero for static or infinite mass, otherwise 1/(1e-5 + mass): mass 2 gives about
            // 0.499998, and a finite mass like 2e9 gives a small nonzero value even though
            // InfiniteMass is true.
            if (_isStatic)
            {
                return 0.0f;
            }
            else
            {
                // inf mass reduces to zero inv mass
                return float.IsInfinity(_mass) ? 0.0f : 1.0f / (1e-5f + _mass);
            }
        }
    }
    
    // actual raw mass (might report infinite mass)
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
    
    // body's velocity
    public Vector3 Velocity
    {
        get
        {
            BC_Body savedBody = Body;
            // Colliders without a body report zero velocity.
            return (savedBody != null) ? savedBody.Velocity : Vector3.zero;
        }
    }
    
    // C/D shape [[ABSTRACT]]
    public abstract BC_Shape Shape
    {
        get;
    }

    public abstract void ResetShape();
    
    // layer of the collider
    public int Layer
    {
        get { return gameObject.layer; }
    }
    
    // layer LayerMask
    public int LayerMask
    {
        // Own layer bit plus both extra masks: a collider on layer 3 with an add mask of 16 and no
        // shared data gives 8 | 16 = 24.
        get { return (1 << Layer) | savedAddLayer | _addLayerMask.value; }
    }
    
    // register handler
    public void RegisterCollisionCheck(IBC_CollisionCheck check)
    {
        // Only one checker is held; registering replaces any previous one.
        collisionChecker = check;
    }
        
    // unregister handler
    public void UnregisterCollisionCheck(IBC_CollisionCheck check)
    {
        // Clears the slot only when the given checker is the current one, so unregistering an
        // older checker leaves a newer one in place.
        if (collisionChecker == check)
        {
            collisionChecker = null;
        }
    }
        
    // IsStatic
    public bool IsStatic
    {
        get
        {
            return _isStatic;
        }
        set
        {
            // Removing before the flag changes and re-adding after lets the holder see the old
            // value on removal and the new one on addition; a collider never enabled has no cached
            // holder, so only the flag changes, and a disabled one is removed but not re-added.
            if (savedHolder != null)
            {
                savedHolder.RemoveCollider(this);
            }

            _isStatic = value;

            if (savedHolder != null && isActiveAndEnabled)
            {
                savedHolder.AddCollider(this);
            }
        }
    }        
    
    // IsTrigger
    public bool IsTrigger
    {
        get
        {
            return _isTrigger;
        }
        set
        {
            // Same remove, change and re-add sequence as IsStatic.
            if (savedHolder != null)
            {
                savedHolder.RemoveCollider(this);
            }

            _isTrigger = value;

            if (savedHolder != null && isActiveAndEnabled)
            {
                savedHolder.AddCollider(this);
            }
        }
    }
    
    // register dynamic trigger events
    public bool DynTriggerEvents
    {
        get
        {
            return _dynTriggerEvents;
        }
    }

    // attrib to object -> take shared + own mask
    public int CollidesLayer
    {
        // Collides-with mask merged from the collider's own mask and the shared data's; a value
        // set here lasts until UpdateLayers runs again on Awake or a SharedData change.
        get
        {
            return savedLayer;
        }
        set
        {
            savedLayer = value;
        }
    }

    // fresh = after reset
    public BC_Shape FreshShape
    {
        get
        {
            // Forces a reset first, so callers read Shape only after ResetShape has run.
            ResetShape();
            return Shape;
        }
    }

    // bounds
    public virtual Bounds Bounds
    {
        get
        {
            return Shape.Bounds;
        }
    }
#endregion

#region MonoBehaviour methods
    // update layers
    private void UpdateLayers()
    {
        // Own collides-with mask OR the shared one; the add mask restarts from 0, so removing the
        // shared data also drops its extra bits.
        savedLayer = (int)_collidesWith;
        savedAddLayer = 0;
        if (_sharedData != null)
        {
            savedLayer |= _sharedData.CollidesLayer;
			savedAddLayer |= _sharedData.AddLayerMask;
        }
    }
    
    private void Awake()
    {
        UpdateLayers();
    }

    // holders
    private void OnEnable()
    {
        // The first enable resolves and caches the holder through the Holder property.
        Holder.AddCollider(this);
    }

	private void OnDisable()
	{
        // Uses the cached field so disabling never runs the parent search; nothing is removed if
        // the collider was never enabled.
        if (savedHolder != null)
		{
            savedHolder.RemoveCollider(this);
		}
	}
    
    // force-refresh
    public void ForceRefresh()
    {
        // Re-registers with the cached holder; a collider never enabled has no holder and is left
        // alone, and an inactive one is only removed.
        if (savedHolder != null)
		{
            savedHolder.RemoveCollider(this);
			if (isActiveAndEnabled)
				savedHolder.AddCollider(this);
		}
    }
#endregion

#region Collision stuff
    // collision check
    public bool FinalCollisionCheck(BC_Collider other)
    {
        // With no checker registered every pair passes.
        return collisionChecker == null ? true : collisionChecker.CheckCollision(this, other);
    }

    // get collider name
    private static string ColliderName(BC_Collider col)
    {
        if (col == null)
        {
            return "Null";
        }

        // Prefixes the body's name and a dot when the collider belongs to a body.
        return (col.Body != null ? col.Body.name + "." + col.name : col.name);
    }
#endregion

#region Collider events
    // register
    public void RegisterEventListener(IBC_CollisionEventListener listener)
    {
        events.RegisterListener(listener);
    }

    public void UnregisterEventListener(IBC_CollisionEventListener listener)
    {
        events.UnregisterListener(listener);
    }

    // send event
    public void SendCollisionEvent(BC_CollisionData data, EventMode mode)
    {
        switch (mode)
        {
            case EventMode.Enter:
                events.SendCollisionEnter(data);
                break;
            case EventMode.Stay:
                events.SendCollisionStay(data);
                break;
            case EventMode.Exit:
                events.SendCollisionExit(data);
                break;
            default:
                break;
        }
    }

    public void SendTriggerEvent(BC_TriggerData data, EventMode mode)
    {
        switch (mode)
        {
            case EventMode.Enter:
                events.SendTriggerEnter(data);
                break;
            case EventMode.Stay:
                events.SendTriggerStay(data);
                break;
            case EventMode.Exit:
                events.SendTriggerExit(data);
                break;
            default:
                break;
        }
    }

    // fast null
    public static bool NullOrInactive(BC_Collider col)
	{
		// Unity's overloaded null test also treats a destroyed collider as null; a disabled
		// component or an object inactive in the hierarchy counts as inactive.
		return (col == null) || !col.enabled || !col.gameObject.activeInHierarchy;
	}
    
    // generic
    public bool ConsumeEvents
    {
        get
        {
            // The reverse of NullOrInactive for a collider that is not null.
            return enabled && gameObject.activeInHierarchy;
        }
    }
#endregion
}
