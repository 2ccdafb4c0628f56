/*
 * Makes an entity push Pushable objects it walks into. While it is colliding, not in an action and
 * moving, contacts whose normal faces against the movement within half of _pushAngle are checked,
 * and the first Pushable that accepts starts a timed push. DoPush fires after _pushTime of
 * continued pressing on that target. Once the pressing stops the push state is cleared, and the
 * push animation is popped only when stopCountdown reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Ittle 2/Entity/Pusher")]
public class EntityPusher : EntityComponent, IUpdatable {
  [SerializeField] private float _pushDist = 1;
  [SerializeField] private float _pushAngle = 0;
  [SerializeField] private float _pushTime = 0.5f;
  [SerializeField] private string _pushAnim;

  private CollisionDetector detector;
  private float realAngle;
  private Pushable.PushData pushData;
  private Pushable pushTarget;
  private float timer;
  private Vector3 pushNormal;
  private bool isPushing;
  private int stopCountdown;
  private GameObject collisionTarget;
  private EntityAnimator.AnimatorState animState;


  void IUpdatable.UpdateObject() {
    Vector3 targetOffDir;
    if (detector.IsColliding && !owner.IsInAction && owner.GetMoveDirection(out targetOffDir)) {
      // Reversed so it lines up with the normals of surfaces the entity moves into.
      targetOffDir = -targetOffDir.normalized;
      List<CollisionDetector.CollisionData> data = detector.GetCollisions();
      
      if (pushTarget != null) {
        CollisionDetector.CollisionData oData;
        // During a push only the contact with the current target counts; if it is gone or out of
        // the cone, control falls through to StopPush.
        if (FindData(data, pushTarget.gameObject, out oData)) {
          float dot = Vector3.Dot(targetOffDir, oData.normal);
          if (dot > realAngle) {
            UpdatePush();
            return;
          }
        }
      } else {
        for (int i = 0; i < data.Count; ++i) {
          Vector3 offDir = (owner.WorldPosition - data[i].point).normalized;
          Vector3 toDir = data[i].normal;
          // Only contacts whose normal points toward the entity are considered.
          if (Vector3.Dot(offDir, toDir) > 0) {
            float dot = Vector3.Dot(targetOffDir, toDir);
            if (dot > realAngle) {
              Pushable pusher = data[i].gameObject.GetComponent<Pushable>();
              if (pusher != null && TryStartPush(pusher, -toDir)) return;
              else if (data[i].gameObject == collisionTarget) stopCountdown = 3;
            }
          }
        }
      }
    }
    
    // Each frame without a valid push decrements the countdown, and the animation stops only when
    // it reaches exactly zero. Example: after TryStartPush sets 5, five frames without contact
    // give 4, 3, 2, 1, 0, and the fifth frame pops it.
    if (isPushing || collisionTarget != null) StopPush((stopCountdown -= 1) == 0);
  }
  
  /// <summary>
  /// Cosine of the half angle: _pushAngle 90 gives about 0.707, so contacts within 45 degrees
  /// count.
  /// </summary>
  void Awake() { realAngle = Mathf.Cos(_pushAngle * 0.5f * Mathf.Deg2Rad); }

  protected override void DoEnable(Entity owner) {
    detector = CollisionDetector.GetOrAdd(owner.gameObject, true);
  }
  
  protected override void DoActivate() { timer = 0; pushTarget = null; isPushing = false; animState = null; }
  
  private bool TryStartPush(Pushable target, Vector3 dir) {
    pushData = new Pushable.PushData(dir, _pushDist, Pushable.PushMode.Normal, owner);
    if (target.CanBePushed(pushData)) {
      pushTarget = target;
      timer = _pushTime;
      isPushing = true;
      // The animation and collisionTarget are set only when no push animation is playing and a
      // name is given.
      if (animState == null && !string.IsNullOrEmpty(_pushAnim)) {
        collisionTarget = target.gameObject;
        animState = owner.PushAnimation(_pushAnim);
      }
      stopCountdown = 5;
      return true;
    }
    return false;
  }
  
  private void StopPush(bool stopAnim) {
    pushTarget = null;
    isPushing = false;
    if (stopAnim) {
      collisionTarget = null;
      if (animState != null) { 
        owner.PopAnimation(animState);
        animState = null;
      }
    }
  }
  
  private void UpdatePush() {
    timer -= Time.deltaTime;
    if (timer <= 0) {
      Pushable target = pushTarget;
      // State is cleared before DoPush, and the animation is kept for the countdown to stop.
      StopPush(false);
      target.DoPush(pushData);
    }
  }
  
  private static bool FindData(List<CollisionDetector.CollisionData> data, GameObject obj, 
      out CollisionDetector.CollisionData result) {
    // Returns the last contact with that object.
    for (int i = data.Count - 1; i >= 0; --i) {
      if (data[i].gameObject == obj) {
        result = data[i];
        return true;
      }
    }
    result = default(CollisionDetector.CollisionData);
    return false; 
  }
}
