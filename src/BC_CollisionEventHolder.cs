/*
 * Keeps the listener list together with an array snapshot of it, and the sends iterate the
 * snapshot. Registering or unregistering only marks the snapshot stale, and the next send rebuilds
 * it, so repeated sends with no change reuse one array. Each send picks listeners by interface
 * type and checks them against the live list before calling them.
 */
using System.Collections.Generic;

/// <summary>
/// The listeners of one collider. Each event goes to the listeners that implement its interface,
/// newest first. A send walks a copy of the list, so a listener may register or unregister any
/// listener while it is told; one unregistered during the send is not told.
/// </summary>
public class BC_CollisionEventHolder
{
    private List<IBC_CollisionEventListener> listeners = new List<IBC_CollisionEventListener>();
    private IBC_CollisionEventListener[] sending = new IBC_CollisionEventListener[0];
    /// <summary>
    /// Set when the list differs from the snapshot held in sending.
    /// </summary>
    private bool changed;

    public void RegisterListener(IBC_CollisionEventListener listener)
    {
        // Null and a listener already present are ignored, so each listener is told at most once
        // per event.
        if (listener != null && !listeners.Contains(listener))
        {
            listeners.Add(listener);
            changed = true;
        }
    }

    public void UnregisterListener(IBC_CollisionEventListener listener)
    {
        // Removing an unknown listener returns false and leaves the snapshot valid.
        changed |= listeners.Remove(listener);
    }

    private IBC_CollisionEventListener[] Current
    {
        get
        {
            if (changed)
            {
                changed = false;
                // A fresh array is made rather than refilled, so a send still walking the old one
                // is not affected by a change made during it.
                sending = listeners.ToArray();
            }
            return sending;
        }
    }

    private bool Gone(IBC_CollisionEventListener listener)
    {
        return !listeners.Contains(listener);
    }

    public void SendCollisionEnter(BC_CollisionData data)
    {
        IBC_CollisionEventListener[] all = Current;
        // Walking from the end gives newest first, since Add appends. A listener registered during
        // this send is not in all, so it is first told on the next send.
        for (int i = all.Length - 1; i >= 0; --i)
        {
            IBC_CollisionEnterListener l = all[i] as IBC_CollisionEnterListener;
            if (l != null && !Gone(l)) l.OnCollisionEnter(data);
        }
    }

    public void SendCollisionStay(BC_CollisionData data)
    {
        IBC_CollisionEventListener[] all = Current;
        for (int i = all.Length - 1; i >= 0; --i)
        {
            IBC_CollisionStayListener l = all[i] as IBC_CollisionStayListener;
            if (l != null && !Gone(l)) l.OnCollisionStay(data);
        }
    }

    public void SendCollisionExit(BC_CollisionData data)
    {
        IBC_CollisionEventListener[] all = Current;
        for (int i = all.Length - 1; i >= 0; --i)
        {
            IBC_CollisionExitListener l = all[i] as IBC_CollisionExitListener;
            if (l != null && !Gone(l)) l.OnCollisionExit(data);
        }
    }

    public void SendTriggerEnter(BC_TriggerData data)
    {
        IBC_CollisionEventListener[] all = Current;
        for (int i = all.Length - 1; i >= 0; --i)
        {
            IBC_TriggerEnterListener l = all[i] as IBC_TriggerEnterListener;
            if (l != null && !Gone(l)) l.OnTriggerEnter(data);
        }
    }

    public void SendTriggerStay(BC_TriggerData data)
    {
        IBC_CollisionEventListener[] all = Current;
        for (int i = all.Length - 1; i >= 0; --i)
        {
            IBC_TriggerStayListener l = all[i] as IBC_TriggerStayListener;
            if (l != null && !Gone(l)) l.OnTriggerStay(data);
        }
    }

    public void SendTriggerExit(BC_TriggerData data)
    {
        IBC_CollisionEventListener[] all = Current;
        for (int i = all.Length - 1; i >= 0; --i)
        {
            IBC_TriggerExitListener l = all[i] as IBC_TriggerExitListener;
            if (l != null && !Gone(l)) l.OnTriggerExit(data);
        }
    }
}
