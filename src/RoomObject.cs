/*
 * Ties a scene object's lifecycle to its LevelRoom and passes each step on to its
 * RoomObjectComponents. On Awake it gathers the child components sorted by priority and enables
 * them. It then subscribes to the room's init, activate, deactivate and deactivate-done events,
 * replaying init and activate if the room has already reached them. Per-spawn data lives in a
 * State struct that SetRoom replaces wholesale: the spawner, the local event channel, despawn
 * actions, listeners and a name-to-value store. DeactivateObject tears the object down, notifies
 * listeners and despawn actions, then detaches it from any room.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Room object")]
public class RoomObject : MonoBehaviour
{
    public delegate void EventFunc(RoomObject obj);
    public delegate void SwitchFunc(RoomObject obj, RoomObject replace);

    [SerializeField]
    private LevelRoom _room;
    [SerializeField]
    private bool _hideInactive = true;

    // instance
    private List<RoomObjectComponent> allComps;

    /// <summary>
    /// State is a struct held in a field, so the event accessors and helper calls below modify this
    /// field in place. Assigning a new State drops all its listeners and data at once.
    /// </summary>
    private State state;
    public event EventFunc OnDisabled
    {
        add
        {
            state.OnDisabled += value;
        }
        remove
        {
            state.OnDisabled -= value;
        }
    }

    public event SwitchFunc OnReplaced
    {
        add
        {
            state.OnReplaced += value;
        }
        remove
        {
            state.OnReplaced -= value;
        }
    }

    /// <summary>
    /// Created lazily, so SendLocalEvent does nothing until something has read this property.
    /// </summary>
    public GenericGameEvents LocalEvents
    {
        get
        {
            if (state.localEvents == null)
            {
                state.localEvents = new GenericGameEvents();
            }
            return state.localEvents;
        }
    }

    public LevelRoom Room
    {
        get
        {
            // When no room is assigned, the parents are searched once and the result is cached.
            if(_room == null)
            {
                _room = TransformUtility.FindInParents<LevelRoom>(transform);
            }
            return _room;
        }
    }

    public Entity Spawner
    {
        get
        {
            return state.spawner;
        }
    }

    public void SendLocalEvent(string eventName, object data = null)
    {
        if(state.localEvents != null)
        {
            state.localEvents.SendEvent(eventName, data);
        }
    }

    /// <summary>
    /// Registered actions fire with the object's position when DeactivateObject runs.
    /// </summary>
    public void RegisterDespawnEvent(IGameActionEvent ev)
    {
        if(state.onDespawn == null)
        {
            state.onDespawn = new GameActionEventContainer();
        }

        state.onDespawn.Add(ev);
    }

    public void SetStateData(string name, object value)
    {
        state.SetData(name, value);
    }

    public bool GetStateData(string name, out object value)
    {
        return state.GetData(name, out value);
    }

    /// <summary>
    /// Because the search runs backwards over the sorted list, it returns the matching component
    /// with the highest CompPrio. It needs SetupComps to have run.
    /// </summary>
    public T GetRoomObjectComponent<T>() where T : RoomObjectComponent
    {
        for(int i = allComps.Count - 1; i >= 0; --i)
        {
            var v = allComps[i] as T;
            if(v != null)
            {
                return v;
            }
        }

        return null;
    }

    /// <summary>
    /// The component is added to the given transform, or to this object, and enabled at once, but
    /// it is not initialized or activated here.
    /// </summary>
    public T AddRoomObjectComponent<T>(Transform parent = null) where T : RoomObjectComponent
    {
        if(parent == null)
        {
            parent = transform;
        }

        var v = parent.gameObject.AddComponent<T>();
        allComps.Add(v);
        v.Enable(this);

        return v;
    }

    private struct State
    {
        public bool activated;
        public bool wasSpawned;
        public Entity spawner;
        public GenericGameEvents localEvents;
        public GameActionEventContainer onDespawn;

        public event EventFunc OnDisabled;
        public event SwitchFunc OnReplaced;

        public void SendDisabled(RoomObject obj)
        {
            if(OnDisabled != null)
            {
                OnDisabled(obj);
            }
        }

        public void SendReplaced(RoomObject obj, RoomObject replace)
        {
            if(OnReplaced != null)
            {
                OnReplaced(obj, replace);
            }
        }

        public void SendOnDespawn(Vector3 pos)
        {
            if(onDespawn != null)
            {
                onDespawn.Fire(pos);
            }
        }

        private Dictionary<string, object> generalData;

        public void SetData(string name, object value)
        {
            if(generalData == null)
            {
                generalData = new Dictionary<string, object>();
            }

            generalData[name] = value;
        }

        public bool GetData(string name, out object value)
        {
            if(generalData == null)
            {
                // When nothing has ever been stored, value comes back as a boxed 0f. A missing
                // name in an existing store yields null instead.
                value = 0.0f;
                return false;
            }

            return generalData.TryGetValue(name, out value);
        }
    }

    private void SetupComps()
    {
        // This runs once. GetOwner can trigger it before Awake when a component asks for its owner
        // first.
        if(allComps == null)
        {
            // The true argument includes inactive children, so hidden objects still get their
            // components set up.
            allComps = new List<RoomObjectComponent>(GetComponentsInChildren<RoomObjectComponent>(true));
            if(_room == null)
            {
                _room = TransformUtility.FindInParents<LevelRoom>(transform);
            }
            // Sorts in ascending CompPrio: priorities 2 and 5 give -3, placing 2 first. The
            // backward loops then enable, init and activate higher priorities first.
            allComps.Sort((RoomObjectComponent a, RoomObjectComponent b) =>
            {
                return a.CompPrio - b.CompPrio;
            });

            for (int i = allComps.Count - 1; i >= 0; --i)
            {
                allComps[i].Enable(this);
            }
        }
    }

    private void Awake()
    {
        SetupComps();
        RegisterCallbacks();
    }

    private void Start()
    {
        // Without a room the object activates itself. With a room that is not active, the object
        // is hidden if _hideInactive is set.
        if(_room == null)
        {
            if(!state.activated)
            {
                Activate();
            }
        }
        else if(!_room.IsActive && _hideInactive)
        {
            gameObject.SetActive(false);
        }
    }

    private void RegisterCallbacks()
    {
        if(_room != null)
        {
            _room.OnInited += Init;
            _room.OnActivated += Activate;
            _room.OnDeactivated += DeactivateComps;
            _room.OnDeactivateDone += DeactivateFinal;
            // Replays room events that were already raised, so objects registered late still get
            // Init and Activate.
            if (_room.IsInited)
            {
                Init();
            }

            if (_room.IsActive)
            {
                Activate();
            }
        }
    }

    private void UnregisterCallbacks()
    {
        if(_room != null)
        {
            _room.OnInited -= Init;
            _room.OnActivated -= Activate;
            _room.OnDeactivated -= DeactivateComps;
            _room.OnDeactivateDone -= DeactivateFinal;
        }
    }

    private void OnDestroy()
    {
        UnregisterCallbacks();
    }

    public void Init()
    {
        for (int i = allComps.Count - 1; i >= 0; --i)
        {
            allComps[i].Init();
        }
    }

    public void SendReplaced(RoomObject replace)
    {
        for (int i = allComps.Count - 1; i >= 0; --i)
        {
            allComps[i].Replaced(replace);
        }
        state.SendReplaced(this, replace);
    }
    public void SetRoom(LevelRoom room, bool wasSpawned)
    {
        // Unsubscribes from the old room, discards the whole State including events, data and
        // spawner, then subscribes to the new room. The explicit Init runs only when a room is
        // given.
        UnregisterCallbacks();

        state = new State();
        state.wasSpawned = wasSpawned;
        _room = room;

        RegisterCallbacks();
        if(room != null)
        {
            Init();
        }
    }

    public void Activate()
    {
        if(_hideInactive)
        {
            // The object is shown before its components are activated.
            gameObject.SetActive(true);
        }

        state.activated = true;
        enabled = true;
        for(int i = allComps.Count-1; i >= 0; --i)
        {
            allComps[i].Activate(_room, state.wasSpawned);
        }
    }

    public void Deactivate()
    {
        DeactivateComps();
        DeactivateFinal();
    }

    private void DeactivateComps()
    {
        for (int i = allComps.Count - 1; i >= 0; --i)
        {
            allComps[i].Deactivate(_room);
        }
        state.activated = false;
    }

    private void DeactivateFinal()
    {
        if (_hideInactive)
        {
            gameObject.SetActive(false);
        }

        // Spawned objects also drop their room subscriptions once deactivated.
        if (state.wasSpawned)
        {
            UnregisterCallbacks();
        }
    
        enabled = false;
    }

    public void SetSpawner(Entity ent)
    {
        state.spawner = ent;
    }

    public void ActivateObject()
    {
        gameObject.SetActive(true);
    }

    public void DeactivateObject()
    {
        Deactivate();

        // These notifications must run after deactivation but before SetRoom(null) replaces the
        // State, which would drop the listeners and despawn actions.
        state.SendDisabled(this);
        state.SendOnDespawn(transform.position);

        SetRoom(null, false);
    }

    public static RoomObject GetOwner(RoomObjectComponent comp)
    {
        var res = TransformUtility.FindInParents<RoomObject>(comp.transform);
        if(res != null)
        {
            // Builds the found owner's component list even if its Awake has not run yet.
            res.SetupComps();
            return res;
        }

        return null;
    }
}
