/*
 * Base class for behaviours driven by a RoomObject. The owner calls the public Enable, Init,
 * Activate, Deactivate and Replaced methods, which forward to protected virtual hooks that
 * subclasses override. Activate and Deactivate also toggle the behaviour's enabled flag.
 */
using UnityEngine;

public abstract class RoomObjectComponent : UpdateBehaviour
{
    [SerializeField]
    private int _compPrio;

    protected RoomObject owner;

    public LevelRoom Room
    {
        get
        {
            // Finds and caches the owner when Room is read before Enable has been called.
            if(owner == null)
            {
                owner = RoomObject.GetOwner(this);
            }

            return owner.Room;
        }
    }

    public int CompPrio
    {
        get
        {
            return _compPrio;
        }
    }

    protected virtual void DoEnable(RoomObject owner)
    { }
    public void Enable(RoomObject owner)
    {
        this.owner = owner;
        DoEnable(owner);
    }

    protected virtual void DoInit()
    { }
    public void Init()
    {
        DoInit();
    }

    protected virtual void DoActivate(LevelRoom room)
    { }

    /// <summary>
    /// Spawned objects are activated the same way as placed ones unless a subclass overrides this
    /// hook.
    /// </summary>
    protected virtual void DoActivateSpawned(LevelRoom room)
    {
        DoActivate(room);
    }

    public void Activate(LevelRoom room, bool spawned)
    {
        // The behaviour is enabled before its hook runs, while Deactivate disables it before its
        // hook.
        enabled = true;

        if(spawned)
        {
            DoActivateSpawned(room);
        }
        else
        {
            DoActivate(room);
        }
    }

    protected virtual void DoDeactivate(LevelRoom room)
    { }
    public void Deactivate(LevelRoom room)
    {
        enabled = false;
        DoDeactivate(room);
    }

    protected virtual void DoReplaced(RoomObject other)
    { }

    public void Replaced(RoomObject other)
    {
        DoReplaced(other);
    }
}
