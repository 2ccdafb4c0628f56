/*
 * Passes trigger enter and exit events from this object's collider on to a listener found on
 * _target. It registers for collider events in Awake and unregisters in OnDestroy. Stay events are
 * not forwarded, since this class does not implement the stay listener.
 */
using UnityEngine;

public class TriggerRerouter : MonoBehaviour, IBC_TriggerEnterListener, IBC_TriggerExitListener {

    [SerializeField]
	private GameObject _target;

    private BC_Collider betterCollider;

    /// <summary>
    /// The listener is looked up on every event, so components added to or removed from _target
    /// later are picked up. With no target or no listener, the event is dropped.
    /// </summary>
    void IBC_TriggerEnterListener.OnTriggerEnter(BC_TriggerData collider)
    {
        if (_target != null)
        {
            var listener = GameObjectUtility.GetComponentInterface<IBC_TriggerEnterListener>(_target);

            if (listener != null)
            {
                listener.OnTriggerEnter(collider);
            }
        }
    }

    void IBC_TriggerExitListener.OnTriggerExit(BC_TriggerData collider)
    {
        if (_target != null)
        {
            var listener = GameObjectUtility.GetComponentInterface<IBC_TriggerExitListener>(_target);

            if (listener != null)
            {
                listener.OnTriggerExit(collider);
            }
        }
    }

    private void Awake()
    {
        betterCollider = PhysicsUtility.RegisterColliderEvents(gameObject, this);
    }

    private void OnDestroy()
    {
        PhysicsUtility.UnregisterColliderEvents(betterCollider, this);
    }

}
