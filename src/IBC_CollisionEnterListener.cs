/*
 * Collision-event listener that is handed the collision data on enter.
 */
using UnityEngine;

public interface IBC_CollisionEnterListener : IBC_CollisionEventListener
{
    void OnCollisionEnter(BC_CollisionData data);
}
