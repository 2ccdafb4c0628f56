using System;
using UnityEngine;

/// <summary>
/// Something an entity does for a while: an attack, a jump, a charge. The entity runs one action
/// at a time: Fire starts it, UpdateAction runs it each frame until DoUpdate returns false, and
/// Stop ends it, cancelled or not. A running action is replaced only by one that may override it,
/// by default one of a higher priority.
/// </summary>
public abstract class EntityAction : EntityComponent {
    public delegate void OnStoppedFunc(bool cancelled);
    public delegate void ActionEventFunc(Entity ent, EntityAction action);

    /// <summary>
    /// What the action is asked to do: a direction, a target, and who to tell when it stops.
    /// </summary>
    public class ActionData {
        public Vector3 dir;
        public Transform target;
        public OnStoppedFunc onStopped;
    }

    /// <summary>
    /// A priority that holds from timeMul (a fraction of the action's time) on.
    /// </summary>
    [Serializable]
    public class TimePrio {
        public float timeMul;
        public int prio;
    }

    [SerializeField]
    private string _actionName;
    [SerializeField]
    private int _priority;

    private ActionData currentData;
    private bool running;
    private float runTime;

    public event ActionEventFunc OnFired;
    public event ActionEventFunc OnStopped;

    public string ActionName {
        get { return _actionName; }
    }

    public int CurrentPriority {
        get { return GetPrio(); }
    }

    /// <summary>
    /// Named values of the action: "time" is how long it has run, "prio" its current priority.
    /// </summary>
    public virtual bool GetActionData(string name, out float value) {
        if (name == "time") {
            value = runTime;
            return true;
        }
        if (name == "prio") {
            value = CurrentPriority;
            return true;
        }
        value = 0;
        return false;
    }

    public virtual bool CanDoAction(ActionData data) {
        return true;
    }

    protected virtual int GetPrio() {
        return _priority;
    }

    /// <summary>
    /// Whether this action may replace the running one.
    /// </summary>
    protected virtual bool CheckOverride(EntityAction other) {
        return GetPrio() > other.CurrentPriority;
    }

    protected virtual void DoAction(ActionData data) {
    }

    protected virtual void StopAction(bool cancel) {
    }

    /// <summary>
    /// Returns false when the action is done.
    /// </summary>
    protected virtual bool DoUpdate() {
        return false;
    }

    protected virtual bool CheckCanRelease {
        get { return false; }
    }

    protected virtual void DoReleaseAction() {
    }

    public bool CanOverride(EntityAction other) {
        return CheckOverride(other);
    }

    public void Fire(ActionData data) {
        currentData = data;
        running = true;
        runTime = 0;
        DoAction(data);
        if (OnFired != null) {
            OnFired(owner, this);
        }
    }

    public bool UpdateAction() {
        runTime += Time.deltaTime;
        return DoUpdate();
    }

    public void Stop(bool cancel) {
        if (!running) {
            return;
        }
        running = false;
        StopAction(cancel);
        ActionData data = currentData;
        currentData = null;
        if (data != null && data.onStopped != null) {
            data.onStopped(cancel);
        }
        if (OnStopped != null) {
            OnStopped(owner, this);
        }
    }

    /// <summary>
    /// Lets go of a held action (the button was released); only actions that can be released
    /// take notice.
    /// </summary>
    public void Release() {
        if (running && CheckCanRelease) {
            DoReleaseAction();
        }
    }

    /// <summary>
    /// Runs another action as a part of this one, outside the entity's action slot.
    /// </summary>
    protected void DelegateDoAction(EntityAction action, ActionData data) {
        action.Fire(data);
    }

    protected void DelegateStopAction(EntityAction action, bool cancel) {
        action.Stop(cancel);
    }

    protected bool DelegateUpdateAction(EntityAction action) {
        return action.UpdateAction();
    }
}
