/*
 * Collision-event listener that is handed the collision data on exit.
 */
using UnityEngine;

public interface IBC_CollisionExitListener : IBC_CollisionEventListener
{
    void OnCollisionExit(BC_CollisionData data);
}
