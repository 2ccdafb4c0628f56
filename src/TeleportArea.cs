/*
 * Teleports any object that has a Teleportable component while it stays inside this object's
 * trigger, provided the base class's CanTeleport check passes. Collider events are registered in
 * Awake and unregistered in OnDestroy.
 */
using UnityEngine;

public class TeleportArea : Teleporting, IBC_CollisionEventListener, IBC_TriggerStayListener, IColliderDependent {
    private BC_Collider betterCollider;
    void IBC_TriggerStayListener.OnTriggerStay(BC_TriggerData data) {
        // The check runs before the component lookup, so a blocked teleporter skips the lookup on
        // each stay event.
        if (!base.CanTeleport()) {
            return;
        }

        var component = data.collider.GetComponent<Teleportable>();
        if (component != null) {
            this.Teleport(component);
        }
    }


    private void Awake() {
        this.betterCollider = PhysicsUtility.RegisterColliderEvents(base.gameObject, this);
    }


    private void OnDestroy() {
        PhysicsUtility.UnregisterColliderEvents(this.betterCollider, this);
    }
}
