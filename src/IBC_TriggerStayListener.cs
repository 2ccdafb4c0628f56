/*
 * Collision-event listener that is handed the trigger data while overlap stays.
 */
using UnityEngine;

public interface IBC_TriggerStayListener : IBC_CollisionEventListener
{
    void OnTriggerStay(BC_TriggerData data);
}
