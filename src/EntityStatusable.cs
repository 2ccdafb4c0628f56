using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the statuses an entity has and runs them until they end. A status of a type that is
/// already there, or that overrides one there, takes its place; one that cancels a status there
/// ends it and is not added. Registered affectors, asked in descending priority, may prevent a
/// status from being added at all.
/// </summary>
public class EntityStatusable : EntityComponent, IUpdatable {
    public interface IStatusAffector {
        int Priority { get; }
        bool PreventStatus(StatusType type);
    }

    private List<Status> statuses = new List<Status>();
    private List<IStatusAffector> affectors = new List<IStatusAffector>();

    /// <summary>
    /// Kept sorted by descending Priority; an equal priority goes after the ones already there.
    /// </summary>
    public void RegisterAffector(IStatusAffector affector) {
        int prio = affector.Priority;
        int i = 0;
        while (i < affectors.Count && affectors[i].Priority >= prio) {
            ++i;
        }
        affectors.Insert(i, affector);
    }

    public void UnregisterAffector(IStatusAffector affector) {
        affectors.Remove(affector);
    }

    private bool IsPrevented(StatusType type) {
        for (int i = 0; i < affectors.Count; ++i) {
            if (affectors[i].PreventStatus(type)) {
                return true;
            }
        }
        return false;
    }

    public Status AddStatusType(StatusType type) {
        if (IsPrevented(type)) {
            return null;
        }
        bool cancelled = false;
        for (int i = statuses.Count - 1; i >= 0; --i) {
            Status s = statuses[i];
            if (type.Cancels(s)) {
                statuses.RemoveAt(i);
                s.Stop(true);
                cancelled = true;
            } else if (s.Type == type || type.Overrides(s)) {
                statuses.RemoveAt(i);
                s.Stop(true);
            }
        }
        if (cancelled) {
            return null;
        }
        Status status = type.Apply(owner);
        statuses.Add(status);
        return status;
    }

    public void ClearStatus(StatusType type) {
        for (int i = statuses.Count - 1; i >= 0; --i) {
            Status s = statuses[i];
            if (s.Type == type) {
                statuses.RemoveAt(i);
                s.Stop(true);
            }
        }
    }

    public void RefreshStatusGfx() {
        for (int i = statuses.Count - 1; i >= 0; --i) {
            statuses[i].RefreshGfx();
        }
    }

    protected override void DoDeactivate() {
        for (int i = statuses.Count - 1; i >= 0; --i) {
            Status s = statuses[i];
            statuses.RemoveAt(i);
            s.Stop(true);
        }
    }

    void IUpdatable.UpdateObject() {
        float dt = Time.deltaTime;
        for (int i = statuses.Count - 1; i >= 0; --i) {
            if (i < statuses.Count && statuses[i].Update(dt)) {
                statuses.RemoveAt(i);
            }
        }
    }
}
