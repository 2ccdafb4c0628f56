/*
 * Writes a log line for each collision and trigger event that the BC_Collider on the same
 * GameObject reports. It registers with that collider in OnEnable and unregisters in OnDisable, so
 * events arrive only while the component is enabled. The listener methods are explicit interface
 * members, so they can only be reached through those interfaces.
 */
using UnityEngine;

public class BC_TestColliderEvents : MonoBehaviour, IBC_CollisionEventListener,
                                     IBC_CollisionEnterListener, IBC_CollisionStayListener, IBC_CollisionExitListener,
                                     IBC_TriggerEnterListener, IBC_TriggerStayListener, IBC_TriggerExitListener {

  /// <summary>
  /// When set, the two stay handlers return without logging, leaving only enter and exit messages
  /// for both collisions and triggers.
  /// </summary>
  [SerializeField]
  private bool _ignoreStay;
  private BC_Collider bcCollider;

  void IBC_CollisionEnterListener.OnCollisionEnter(BC_CollisionData data) {
    // Also logs the moving bounds of this object's own body, read through the event's myCollider.
    Debug.Log(name + " collision enter " + data.collider.name + " at " + data.normal + "\n" + data.myCollider.Body.MoveBounds);
  }
  void IBC_CollisionStayListener.OnCollisionStay(BC_CollisionData data) {
    if (_ignoreStay) {
      return;
    }
    Debug.Log(name + " collision stay " + data.collider.name + " at " + data.normal);
  }
  void IBC_CollisionExitListener.OnCollisionExit(BC_CollisionData data) {
    Debug.Log(name + " collision ext " + data.collider.name);
  }
  void IBC_TriggerEnterListener.OnTriggerEnter(BC_TriggerData data) {
    Debug.Log(name + " trigger enter " + data.collider.name);
  }
  void IBC_TriggerStayListener.OnTriggerStay(BC_TriggerData data) {
    if (_ignoreStay) {
      return;
    }
    Debug.Log(name + " trigger stay " + data.collider.name);
  }
  void IBC_TriggerExitListener.OnTriggerExit(BC_TriggerData data) {
    Debug.Log(name + " trigger exit " + data.collider.name);
  }

  private void OnEnable() {
    // Looked up again on each enable; if no BC_Collider is found nothing registers, and OnDisable
    // then does nothing.
    bcCollider = GetComponent<BC_Collider>();
    if (bcCollider != null) {
      bcCollider.RegisterEventListener(this);
    }
  }

  private void OnDisable() {
    if (bcCollider != null) {
      bcCollider.UnregisterEventListener(this);
    }
  }
}
