/*
 * Collision-event listener that is handed the collision data while contact stays.
 */
using UnityEngine;

public interface IBC_CollisionStayListener : IBC_CollisionEventListener
{
    void OnCollisionStay(BC_CollisionData data);
}
