/*
 * Damages Hittables inside a trigger. When `_dmgInterval` is zero or less, each entering collider
 * is hit once; otherwise each Hittable is tracked and hit on a timer. A tracked target starts with
 * its timer set to `_startTime`, and UpdateObject counts it down, hits the target at zero and
 * resets the timer to `_dmgInterval`. Leaving the trigger removes the target. OnDisable
 * unregisters the collider events and clears the list, so re-enabling starts with no targets.
 */
using System.Collections.Generic;
using UnityEngine;

public class TimedDamageArea : UpdateBehaviour, IBC_CollisionEventListener, IBC_TriggerEnterListener, IBC_TriggerExitListener, IBaseUpdateable, IUpdatable {
    [SerializeField]
    private HitData.BaseDamage _damage;
    [SerializeField]
    private float _dmgInterval;
    [SerializeField]
    private float _startTime;
    private List<Target> targets;
    private BC_Collider betterCollider;
    void IBC_TriggerEnterListener.OnTriggerEnter(BC_TriggerData data) {
        // In the immediate mode nothing is tracked. DoDamage looks up the Hittable itself, so
        // colliders without one take no damage.
        if (this._dmgInterval <= 0f) {
            this.DoDamage(data.collider, null);
        } else {
            Hittable component = data.collider.GetComponent<Hittable>();
            if (component != null) {
                if (this.targets == null) {
                    this.targets = new List<Target>();
                }

                // A Hittable that is already tracked, for example one entering through a second
                // collider, is not added again, so it is hit only once per interval.
                for (int i = this.targets.Count - 1; i >= 0; i--) {
                    if (this.targets[i].hittable == component) {
                        return;
                    }
                }

                // For example, `_startTime` 0 hits on the first update after entry, and
                // `_startTime` 0.5 with an interval of 1 hits at 0.5 s, 1.5 s, 2.5 s and so on.
                this.targets.Add(new Target(component, data.collider, this._startTime));
            }
        }
    }


    void IBC_TriggerExitListener.OnTriggerExit(BC_TriggerData data) {
        if (this.targets != null) {
            Hittable component = data.collider.GetComponent<Hittable>();
            // Targets are matched by Hittable, not by collider, so leaving through any collider
            // that carries that Hittable removes the target.
            for (int i = this.targets.Count - 1; i >= 0; i--) {
                if (this.targets[i].hittable == component) {
                    this.targets.RemoveAt(i);
                    return;
                }
            }
        }
    }


    void IUpdatable.UpdateObject() {
        if (this.targets != null) {
            for (int i = this.targets.Count - 1; i >= 0; i--) {
                // Target is a class, so changing the timer here updates the stored entry.
                Target target = this.targets[i];
                target.timer -= Time.deltaTime;
                // A target is hit at most once per frame. The timer resets to the full interval
                // and any overshoot is dropped.
                if (target.timer <= 0f) {
                    target.timer = this._dmgInterval;
                    this.DoDamage(target.collider, target.hittable);
                }
            }
        }
    }


    protected override void OnEnable() {
        base.OnEnable();
        this.betterCollider = PhysicsUtility.RegisterColliderEvents(base.gameObject, this);
    }


    protected override void OnDisable() {
        PhysicsUtility.UnregisterColliderEvents(this.betterCollider, this);
        if (this.targets != null) {
            this.targets.Clear();
        }

        base.OnDisable();
    }


    private void DoDamage(BC_Collider col, Hittable hittable) {
        if (hittable == null) {
            hittable = col.GetComponent<Hittable>();
        }

        if (hittable != null) {
            Vector3 position = base.transform.position;
            Vector3 vector = col.transform.position - position;
            // The hit point is the point on the collider's shape closest to this area's position,
            // and the direction points from the area toward the collider.
            HitData data = new HitData(col.Shape.GetClosestPoint(position), vector.normalized, this, this._damage);
            hittable.DoHit(data);
        }
    }


    /// <summary>
    /// A mutable record for each tracked Hittable, holding the collider it entered with and its
    /// countdown to the next hit.
    /// </summary>
    private class Target {
        public Target(Hittable hittable, BC_Collider collider, float time) {
            this.hittable = hittable;
            this.collider = collider;
            this.timer = time;
        }


        public Hittable hittable;
        public BC_Collider collider;
        public float timer;
    }
}
