/*
 * Collision-event listener that is handed the trigger data on exit.
 */
using UnityEngine;

public interface IBC_TriggerExitListener : IBC_CollisionEventListener
{
    void OnTriggerExit(BC_TriggerData data);
}
