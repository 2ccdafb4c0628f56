/*
 * Collision-event listener that is handed the trigger data on enter.
 */
using UnityEngine;

public interface IBC_TriggerEnterListener : IBC_CollisionEventListener
{
    void OnTriggerEnter(BC_TriggerData data);
}
