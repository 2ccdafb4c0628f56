/*
 * Lets an entity be pushed or floated as a timed entity action. A push request passes CanBePushed,
 * then HandlePush starts the action through owner.DoAction. DoAction clips the end point with a
 * convex cast, snaps it to the floor and releases the entity from the floor; in float mode it also
 * starts an effect, switches the collision layer and holds off environmental death. DoUpdate moves
 * the entity each frame until the timer runs out, StopAction undoes this setup and places the
 * entity at endPos, and a teleport during the move shifts the path.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Entity/Actions/Entity pushable")]
public class EntityPushable : EntityAction, IPushable, Teleportable.IListener {
  public class RealActionData : EntityAction.ActionData {
    public Pushable.PushData data;
  }

  [SerializeField] private bool _canBePushed = false;
  [SerializeField] private bool _canBeFloated = true;
  [SerializeField] private BC_Collider _collider;
  [SerializeField] private PushActionData _pushData;
  
  private RoomPushable.TraceHitFunc savedTraceFunc = new RoomPushable.TraceHitFunc();
  private BC_AABB savedShape = new BC_AABB(Vector3.zero, Vector3.one * 0.25f);
  private Vector3 startPos;
  private Vector3 endPos;
  private float timer;
  private float timeScale;
  private Entity.FloorAttacher attacher;
  private PoolReference<BaseEffect> floatEffect;
  private bool isFloating;
  private bool isPlaying;
  private EntityEnvirodeathable enviroDeathable;
  private Envirodeathable.CancelTag deathCanceller;
  private Teleportable teleportable;
  private CollisionResetHelper collisionReset;


  Component IPushable.PushTarget { get { return owner; } }
  
  /// <summary>
  /// Refuses while a move is running, for an inactive or dead owner, and for any mode that is not
  /// enabled.
  /// </summary>
  bool IPushable.CanBePushed(Pushable.PushData data) {
    if (isPlaying) return false;
    if (owner.InactiveOrDead) return false;
    if (_canBeFloated && data.mode == Pushable.PushMode.Float) return true;
    if (_canBePushed && data.mode == Pushable.PushMode.Normal) return true;
    return false;
  }
  
  bool IPushable.HandlePush(Pushable.PushData data) {
    RealActionData actData = new RealActionData();
    actData.data = data;
    actData.dir = data.dir;
    return owner.DoAction(ActionName, actData);
  }
  
  void Teleportable.IListener.Teleported(Teleporting.Data data) {
    if (isPlaying) {
      // Both ends move by the same offset, so the remaining motion keeps its direction and length.
      Vector3 diff = data.GetAdjustedTarget(startPos) - startPos;
      startPos += diff;
      endPos += diff;
    }
  }
  
  bool Teleportable.IListener.GetTeleportVector(ref Vector3 dir) {
    if (isPlaying) {
      dir = (endPos - startPos).normalized;
      return true;
    }
    return false;
  }
  
  protected override void DoEnable(Entity owner) {
    Pushable.MakePushable(owner.gameObject, this);
    if (_collider == null) _collider = GetComponent<BC_Collider>();
    if (_collider != null) {
      collisionReset = new CollisionResetHelper(_collider, owner.WorldTracePosition - owner.WorldPosition);
    }
    
    enviroDeathable = owner.GetEntityComponent<EntityEnvirodeathable>();
    
    teleportable = Teleportable.AddTeleportableListener(gameObject, this);
  }
  
  protected override void DoActivate() { collisionReset.ResetLayer(false); }
  
  void OnDestroy() {
    Teleportable.RemoveTeleportableListener(teleportable, this);
  }

  private void SetFloatCollLayer() {
    collisionReset.SetIgnoreLayer(_pushData.FloatIgnoreLayer);
  }

  private void ResetCollLayer() {
    collisionReset.ResetLayer(false);
  }

  protected override void DoAction(EntityAction.ActionData dataObj) {
    RealActionData data = (RealActionData)dataObj;
    startPos = owner.WorldPosition;
    // The full-distance end point, which the cast below may shorten.
    endPos = startPos + data.data.dir * data.data.dist;
    
    Vector3 path = endPos - startPos;
    Vector3 scanPos = owner.WorldTracePosition;
    RoomPushable.TraceHitFunc func = savedTraceFunc;
    func.Setup(gameObject, data.data.pusher.gameObject, startPos, endPos, false, false);
    // The fixed box is centred on the trace position and swept along the path, on the layers for
    // this push mode; func.endPos is then the end point after any hit.
    savedShape.Center = scanPos;
    BC_Tracing.Instance.ConvexCastAll(savedShape, scanPos, scanPos + path, func, 
        _pushData.GetCheckLayer(data.data.mode), true);
    endPos = func.endPos;
    
    owner.GetFloorPointForPos(endPos, out endPos);
    
    // Stops a float effect still left from an earlier push.
    if (floatEffect != null && floatEffect.IsValid) floatEffect.Object.Stop();
    
    if (data.data.mode == Pushable.PushMode.Normal) {
      timer = _pushData.PushTime;
      isFloating = false;
    } else {
      timer = _pushData.FloatTime;
      isFloating = true;
      if (_pushData.FloatEffect != null) {
        floatEffect = EffectFactory.Instance.CreateEffect(_pushData.FloatEffect, owner.MakeEffectData());
      }
      SetFloatCollLayer();
      if (enviroDeathable != null) deathCanceller = enviroDeathable.PushCanceller();
    }
    // Makes delta in DoUpdate run from 0 to 1. Example: timer 0.5 gives timeScale 2, and after 0.2
    // s the timer is 0.3, so delta = 1 - 0.6 = 0.4.
    timeScale = 1 / timer;
    
    isPlaying = true;
    // The returned callback reattaches the entity to the floor and is invoked in StopAction.
    attacher = owner.ReleaseFromFloor(this);
  }
  
  protected override void StopAction(bool cancel) { 
    if (deathCanceller != null) {
      // The field is cleared before Stop, so a call back into StopAction during Stop finds no tag
      // to stop again.
      Envirodeathable.CancelTag tag = deathCanceller;
      deathCanceller = null;
      tag.Stop();
    }
    
    if (floatEffect != null) {
      if (floatEffect.IsValid) floatEffect.Object.Stop();
      floatEffect = null;
    }
    
    isPlaying = false;
    
    if (attacher != null) { attacher(); attacher = null; }
    
    if (isFloating) ResetCollLayer();
    
    // The entity is placed at the end point even when the action is cancelled early.
    owner.MovePosition(endPos);
  }
  
  protected override bool DoUpdate() {
    timer -= Time.deltaTime;
    float delta = Mathf.Clamp01(1 - timer * timeScale);
    Vector3 newPos;
    if (isFloating) {
      newPos = _pushData.GetFloatPos(startPos, endPos, Vector3.up, delta);
    } else {
      newPos = Vector3.Lerp(startPos, endPos, delta);
    }
    owner.MovePosition(newPos);
    // Returning false once the timer has run out ends the action.
    return timer > 0;
  }
}
