/*
 * Fires a RoomTrigger when any collider enters its volume and records that collider's Entity as
 * the triggerer. Colliders currently inside are kept in a set. In switch mode the trigger unfires
 * when the last one leaves; otherwise it stays fired. In non-switch mode with `_hintOnTouch`, the
 * trigger reports that it overrides the hint event and sends a hint at its position when it fires.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Triggers/Touch trigger")]
public class TouchTrigger : RoomTrigger, IBC_CollisionEventListener, IBC_TriggerEnterListener, IBC_TriggerExitListener {
    [SerializeField]
    private bool _switch;
    [SerializeField]
    private bool _hintOnTouch;
    private HashSet<BC_Collider> touchers = new HashSet<BC_Collider>();
    private BC_Collider betterCollider;
    void IBC_TriggerEnterListener.OnTriggerEnter(BC_TriggerData data) {
        // The set ignores a repeated entry of the same collider, but Fire still runs on every
        // enter.
        this.touchers.Add(data.collider);
        // The triggerer is null for colliders that have no Entity component.
        this.SetTriggerer(data.collider.GetComponent<Entity>());
        this.Fire();
    }


    void IBC_TriggerExitListener.OnTriggerExit(BC_TriggerData data) {
        this.touchers.Remove(data.collider);
        if (this.touchers.Count == 0 && this._switch) {
            this.Unfire();
        }
    }


    protected override void Awake() {
        base.Awake();
        this.betterCollider = PhysicsUtility.RegisterColliderEvents(base.gameObject, this);
    }


    protected override void OnDestroy() {
        PhysicsUtility.UnregisterColliderEvents(this.betterCollider, this);
        base.OnDestroy();
    }


    protected override bool OverrideHintEvent() {
        return !this._switch && this._hintOnTouch;
    }


    protected override void OnFire() {
        if (!this._switch && this._hintOnTouch) {
            this.SendHint(base.transform.position);
        }
    }


    protected override void DoActivate(LevelRoom room) {
        base.DoActivate(room);
        // Clearing the set on room activation keeps entries from before activation from holding a
        // switch open.
        this.touchers.Clear();
    }
}
