/*
 * Pushes a canceller under _mode onto each Envirodeathable that enters this trigger, and stops it
 * when that deathable exits or this component is disabled. The cancellers list holds at most one
 * record per deathable, so repeated enter events never stack cancellers. Each Cancel owns the
 * CancelTag that PushCanceller returned and stops it on Free.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnvirodeathCanceller : MonoBehaviour, IBC_CollisionEventListener,
    IBC_TriggerEnterListener, IBC_TriggerExitListener {
    [SerializeField]
    private string _mode;

    private BC_Collider betterCollider;
    private List<Cancel> cancellers = new List<Cancel>();

    void IBC_TriggerEnterListener.OnTriggerEnter(BC_TriggerData data) {
        Envirodeathable envirodeathable = data.collider.GetComponent<Envirodeathable>();

        if(envirodeathable != null) {
            // A deathable that already has a record is ignored, so it gets only one tag.
            for(int i = cancellers.Count - 1; i >= 0; --i) {
                if(cancellers[i].deathable == envirodeathable) {
                    return;
                }
            }

            cancellers.Add(new Cancel(envirodeathable, _mode));
        }
    }

    void IBC_TriggerExitListener.OnTriggerExit(BC_TriggerData data) {
        Envirodeathable envirodeathable = data.collider.GetComponent<Envirodeathable>();

        if(envirodeathable != null) {
            for(int i = cancellers.Count - 1; i >= 0; --i) {
                // Stops the tag and drops the record; with one record per deathable, the first
                // match is the only one.
                if(cancellers[i].deathable == envirodeathable) {
                    cancellers[i].Free();
                    cancellers.RemoveAt(i);
                    return;
                }
            }
        }
    }

    void OnEnable() {
        betterCollider = PhysicsUtility.RegisterColliderEvents(gameObject, this);
    }

    void OnDisable() {
        // Every tag is stopped and the list emptied before unregistering, so no canceller outlives
        // this component's enabled period.
        for(int i = cancellers.Count - 1; i >= 0; --i) {
            cancellers[i].Free();
        }

        cancellers.Clear();

        PhysicsUtility.UnregisterColliderEvents(betterCollider, this);
    }

    private class Cancel {
        public Envirodeathable deathable;
        public Envirodeathable.CancelTag tag;

        public Cancel(Envirodeathable deathable, string mode) {
            this.deathable = deathable;
            this.tag = deathable.PushCanceller(mode);
        }

        /// <summary>
        /// A null tag marks the record as freed, so calling Free again does nothing.
        /// </summary>
        public void Free() {
            if(tag != null) {
                tag.Stop();
                tag = null;
                this.deathable = null;
            }
        }
    }
}
