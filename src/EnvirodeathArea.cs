/*
 * While an Envirodeathable collider stays in this trigger, reports it to the shared
 * EnvirodeathSystem under _deathMode, either as a full target or, when only partly inside, as a
 * potential target.
 */
using UnityEngine;

public class EnvirodeathArea : MonoBehaviour, IBC_CollisionEventListener, IBC_TriggerStayListener {
    [SerializeField]
    private string _deathMode;

    private BC_Collider betterCollider;
    private EnvirodeathSystem system;

    void IBC_TriggerStayListener.OnTriggerStay(BC_TriggerData data) {
        Envirodeathable envirodeathable = data.collider.GetComponent<Envirodeathable>();

        if(envirodeathable != null) {
            Bounds testBounds = data.collider.Bounds;

            // Shrinks the test box around its center: extents of 1 become 0.0625, so min and max
            // become two points near the other collider's center.
            testBounds.extents *= 1.0f / 16;

            Bounds myBoundsHalf = betterCollider.Bounds;

            bool isInMin = myBoundsHalf.Contains(testBounds.min);
            bool isInMax = myBoundsHalf.Contains(testBounds.max);

            // Both points inside makes a full target. A single point sends flag 1 for min or flag
            // 2 for max, and the system promotes the target once both flags arrive in the same
            // frame.
            if(isInMin && isInMax) {
                system.PushTarget(_deathMode, envirodeathable);
            }
            else if(isInMin) {
                system.PushPotentialTarget(_deathMode, envirodeathable, 1);
            }
            else if(isInMax) {
                system.PushPotentialTarget(_deathMode, envirodeathable, 2);
            }
        }
    }

    void OnEnable() {
        betterCollider = PhysicsUtility.RegisterColliderEvents(gameObject, this);
        system = EnvirodeathSystem.Instance;
    }

    void OnDisable() {
        PhysicsUtility.UnregisterColliderEvents(betterCollider, this);
    }

    /// <summary>
    /// Pushes the deathable as a full target only when point P lies inside this collider's bounds.
    /// </summary>
    public bool TryPush(Vector3 P, Envirodeathable deathable) {
        if(betterCollider.Bounds.Contains(P)) {
            system.PushTarget(_deathMode, deathable);
            return true;
        }

        return false;
    }
}
