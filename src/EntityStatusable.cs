using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the statuses an entity has and runs them until they end. A status of a type that is
/// already there, or that overrides one there, takes its place; one that cancels a status there
/// ends it and is not added.
/// </summary>
[AddComponentMenu("Ittle 2/Entity/Statusable")]
public class EntityStatusable : EntityComponent, IUpdatable {
    private List<Status> statuses = new List<Status>();

    public Status AddStatusType(StatusType type) {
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
