/*
 * Base for components that react to a room trigger, a room action, or both. Awake subscribes
 * private handlers to the trigger's fire-change, disable and reset events and to the action's fire
 * event, forwarding them to the virtual OnActivate, OnFire and OnReset; OnDestroy removes the same
 * handlers. The public FireOn methods let other code drive the same hooks directly. Triggerer
 * resolves who caused the event from the trigger first, then the action, then a stored value.
 */
using UnityEngine;

[ExecuteInEditMode]
public abstract class RoomEventObserver : UpdateBehaviour
{
    [SerializeField]
    RoomTrigger _trigger;
    [SerializeField]
    RoomAction _action;
    [SerializeField]
    bool _fireOnDisable;
    [SerializeField, HideInInspector]
    bool _isSetup;

    /// <summary>
    /// Fallback triggerer, set through SetTriggerer and cleared when the trigger resets.
    /// </summary>
    Entity storedTriggerer;

    public Entity Triggerer
    {
        get
        {
            if (_trigger != null && _trigger.Triggerer != null)
                return _trigger.Triggerer;
            else if (_action != null && _action.Triggerer != null)
                return _action.Triggerer;

            return storedTriggerer;
        }
    }

    /// <summary>
    /// Null is ignored unless overwriteNull is true, so a later call without an entity keeps the
    /// earlier one.
    /// </summary>
    public void SetTriggerer(Entity ent, bool overwriteNull = false)
    {
        if (ent != null || overwriteNull)
            storedTriggerer = ent;
    }

    /// <summary>
    /// The trigger takes precedence over the action; with neither set, this is false.
    /// </summary>
    public bool IsFired
    {
        get
        {
            if (_trigger != null)
                return _trigger.IsFired;
            else if (_action != null)
                return _action.HasFired;

            return false;
        }
    }

    public void FireOnActivate(bool activate)
    {
        OnActivate(activate);
    }

    public void FireOnFire(bool fast)
    {
        OnFire(fast);
    }

    public void FireOnReset()
    {
        OnReset();
    }

    protected virtual void OnActivate(bool activate) { }
    protected virtual void OnFire(bool fast) { }
    protected virtual void OnReset() { }

    void GotActivate(RoomTrigger trigger, bool activate)
    {
        OnActivate(activate);
    }

    void GotDisabled(RoomTrigger trigger, bool fast)
    {
        OnDisabled(fast);
    }

    void GotReset(RoomTrigger trigger)
    {
        OnReset();
        storedTriggerer = null;
    }

    void GotFire(RoomAction action, bool fast)
    {
        OnFire(fast);
    }

    protected virtual void Awake()
    {
        if (_action != null)
        {
            _action.OnFire += GotFire;
            // An action that fired before this observer woke is replayed in fast mode, so
            // subclasses snap to the fired state.
            if (_action.HasFired)
                FireOnFire(true);
        }

        if (_trigger != null)
        {
            _trigger.OnFireChanged += GotActivate;
            _trigger.OnDisabled += GotDisabled;
            _trigger.OnWasReset += GotReset;

            // An already disabled trigger is handled as a fast disable, which always reaches
            // OnFire.
            if (_trigger.IsDisabled)
                OnDisabled(true);
        }
    }

    protected virtual void OnDestroy()
    {
        if (_action != null)
        {
            _action.OnFire -= GotFire;
        }

        if (_trigger != null)
        {
            _trigger.OnFireChanged -= GotActivate;
            _trigger.OnDisabled -= GotDisabled;
            _trigger.OnWasReset -= GotReset;
        }
    }

    /// <summary>
    /// Fast disables always fire; slow ones fire only when _fireOnDisable is set.
    /// </summary>
    void OnDisabled(bool fast)
    {
        if (fast || _fireOnDisable)
            OnFire(fast);
    }

    void Unused(bool flag)
    {
        _isSetup |= flag;
    }
}
