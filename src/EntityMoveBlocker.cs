/*
 * Tests entities that touch the collider it registers on and returns false when one on the chosen
 * layers already has its center inside that collider, or is moving within _angle of a forward
 * direction; every other case returns true. Awake turns the angle into a cosine once and registers
 * with the object's collider, and OnDestroy unregisters.
 */
using UnityEngine;

public class EntityMoveBlocker : MonoBehaviour, IBC_CollisionCheck {
    [SerializeField]
    private LayerMask _checkLayer;
    [SerializeField]
    private Vector3 _forward = Vector3.forward;
    [SerializeField]
    private bool _useForward = true;
    [SerializeField]
    private bool _absAng;
    [SerializeField]
    private float _angle = 60.0f;
    [SerializeField]
    private string[] _actions;

    private float realAng;
    private BC_Collider betterCollider;

    bool IBC_CollisionCheck.CheckCollision(BC_Collider mine, BC_Collider other) {
        // Tests the bit for the other object's layer: layer 8 gives 1 << 8 = 256, which must also
        // be set in _checkLayer.
        if((_checkLayer & (1 << other.gameObject.layer)) != 0) {
            Entity ent = other.GetComponent<Entity>();

            if(ent != null) {
                // An entity whose center is already inside this collider returns false without any
                // direction test.
                if(!betterCollider.Bounds.Contains(other.Bounds.center)) {
                    Vector3 moveDir;

                    // With no direction found, control falls through to the final return true.
                    if(GetEntDirection(ent, out moveDir)) {
                        moveDir = moveDir.normalized;

                        Vector3 fwdVec;

                        if(_useForward) {
                            fwdVec = transform.TransformDirection(_forward);
                        }
                        else {
                            fwdVec = ent.ForwardVector;
                        }

                        float dot = Vector3.Dot(moveDir, fwdVec);

                        // Makes the reverse direction count as well: a dot of -0.8 becomes 0.8.
                        if(_absAng) {
                            dot = Mathf.Abs(dot);
                        }

                        // The dot exceeds the cosine when the angle is below _angle. With 60
                        // degrees, realAng is 0.5; a unit direction 30 degrees off a unit forward
                        // gives about 0.87, so the result is false.
                        if(dot > realAng) {
                            return false;
                        }
                    }
                }
                else {
                    return false;
                }
            }
        }

        return true;
    }

    void Awake() {
        realAng = Mathf.Cos(_angle * Mathf.Deg2Rad);

        betterCollider = PhysicsUtility.GetCollider(gameObject);

        if(betterCollider != null) {
            betterCollider.RegisterCollisionCheck(this);
        }
        else {
            Debug.LogWarning(name + " wanted collision check but has no collider", this);
        }
    }

    void OnDestroy() {
        if(betterCollider != null) {
            betterCollider.UnregisterCollisionCheck(this);
        }
    }

    /// <summary>
    /// Prefers the entity's own move direction. Failing that, it uses the entity's forward vector,
    /// but only while the name of its current action is listed in _actions; otherwise dir is zero
    /// and the result is false.
    /// </summary>
    private bool GetEntDirection(Entity ent, out Vector3 dir) {
        if(ent.GetMoveDirection(out dir)) {
            return true;
        }

        EntityAction action = ent.CurrentAction;

        if(action != null && _actions != null) {
            int index = System.Array.IndexOf(_actions, action.ActionName);

            if(index != -1) {
                dir = ent.ForwardVector;
                return true;
            }
        }

        dir = Vector3.zero;
        return false;
    }
}
