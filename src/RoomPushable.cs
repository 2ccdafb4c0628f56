/*
 * Moves a block over a fixed time when pushed, either sliding in a straight line or floating along
 * a path from PushActionData. HandlePush computes a target (grid-snapped when _snapToGrid is set),
 * pulls it back to the nearest obstacle with a box sweep, and enables the component. UpdateObject
 * then interpolates each frame. At the end it either chains one more slide when KeepSliding is set
 * and the way is clear, or restores collision, hits and effects and disables itself. Being enabled
 * marks a move in progress and makes CanBePushed refuse. Teleport shifts a move already under way,
 * and DoReplaced hands it to a replacing object.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Room pushable")]
public class RoomPushable : RoomObjectComponent, IPushable, ITeleportable, IBaseUpdateable, IUpdatable
{
	/// <summary>
	/// Edges of the dot-product band that CheckPushNormal treats as an off-axis push direction.
	/// </summary>
	private const float MinVal = 0.125f;
	private const float MaxVal = 0.875f;
	
	[SerializeField]
	private PushActionData _pushData = null;
	[SerializeField]
	private bool _canFloat = true;
	[SerializeField]
	private bool _canPush = true;
	[SerializeField]
	private bool _diagonalPush = false;
	[SerializeField]
	private bool _snapToGrid = true;
	[SerializeField]
	private bool _keepSliding = false;
	[SerializeField]
	private float _traceBoxSize = 0.495f;
	[SerializeField]
	private float _slideTraceLength = 1.0f;
	[SerializeField]
	private DamageTrigger _stopDamager = null;
	[SerializeField]
	private bool _ignoreHitsOnMove = true;
	[SerializeField]
	private MoveTrigger _moveTrigger = null;
	[SerializeField]
	private BaseEffect _slideEffect = null;
	[SerializeField]
	private BaseQuickEffect _startEffect = null;
	
	private RigidBodyController controller;
	private CollisionResetHelper collisionReset;
	private RoomHittable hittable;
	private HittableObjectData.DisableTag disableHitTag;
	private Vector3 startPos;
	private Vector3 endPos;
	private float timer;
	private float timeScale;
	private PoolReference<BaseEffect> floatEffect;
	private PoolReference<BaseEffect> pushEffect;
	private bool isFloating;
	private bool isMoving;
	private bool startKeepSliding;
	private bool forceEndSlide;
	private RoomEnviroDeathable enviroDeathable;
	private Envirodeathable.CancelTag deathCanceller;
	private BC_AABB savedBox;
	
	/// <summary>
	/// Shared sweep callback for HandlePush, Teleport and CanSlideTo; each call runs Setup first to
	/// reset it.
	/// </summary>
	private TraceHitFunc savedFunc = new TraceHitFunc();
	
	/// <summary>
	/// Sweep callback that keeps the closest blocking hit between startPos and endPos and pulls
	/// endPos back to where that hit was found.
	/// </summary>
	public class TraceHitFunc : IBC_TraceFunc
	{
		public Vector3 endPos;
		public BC_Collider hitObject;
		
		private GameObject gameObject;
		private GameObject pusher;
		private Vector3 D;
		private Vector3 startPos;
		private float d2;
		private bool snapToGrid;
		private bool isCheck;
		
		public void Setup(GameObject go, GameObject po, Vector3 startPos, Vector3 endPos, bool snap, bool isCheck = false)
		{
			gameObject = go;
			pusher = po;
			D = endPos - startPos;
			this.startPos = startPos;
			this.endPos = endPos;
			snapToGrid = snap;
			d2 = D.sqrMagnitude;
			this.isCheck = isCheck;
			hitObject = null;
		}
		
		public bool HandleHit(BC_TraceHit hit)
		{
			GameObject go = hit.collider.gameObject;
			if(go != gameObject && go != pusher)
			{
				// hit.t scales the full move; the result keeps the target height. For example,
				// start (0,0,0), end (3,0,0) and t 0.4 give (1.2,0,0), which snaps to (1,0,0);
				// curD2 1 is under 9, so endPos.x becomes 1.
				Vector3 hitPos = startPos + D * hit.t;
				hitPos.y = endPos.y;
				if(snapToGrid)
				{
					hitPos = RoomPushable.GridSnap(hitPos);
				}
				float curD2 = (hitPos - startPos).sqrMagnitude;
				if(curD2 < d2)
				{
					hitObject = hit.collider;
					d2 = curD2;
					endPos.x = hitPos.x;
					endPos.z = hitPos.z;
					// In check mode the first closer hit makes this return true; Teleport treats a
					// true sweep result as blocked.
					if(isCheck)
					{
						return true;
					}
				}
			}
			// Hits on the block itself or on its pusher are ignored.
			return false;
		}
	}

	protected override void DoEnable(RoomObject owner)
	{
		Pushable.MakePushable(gameObject, this);
		controller = GetComponent<RigidBodyController>();
		enviroDeathable = owner.GetRoomObjectComponent<RoomEnviroDeathable>();
		if(_ignoreHitsOnMove)
		{
			hittable = owner.GetComponentInChildren<RoomHittable>();
		}
		Teleportable.OverrideTeleportable(gameObject, this);
		startKeepSliding = _keepSliding;
		// The component stays disabled except during a move, and enabled is what CanBePushed
		// checks.
		enabled = false;
		KeepSliding = startKeepSliding;
	}
	
	protected override void DoActivate(LevelRoom room)
	{
		if(!collisionReset.Valid)
		{
			SetupFloatColl();
		}
	}

	protected override void DoDeactivate(LevelRoom room)
	{
		StopDeathCancel();
		ResetCollLayer();
		KeepSliding = startKeepSliding;
		ResetHit();
	}
	
	protected override void OnDisable()
	{
		StopSlideEffect();
		isMoving = false;
		base.OnDisable();
	}

	void IUpdatable.UpdateObject()
	{
		// Ends the move if it was cleared or the object is dying from the environment.
		if(!isMoving || enviroDeathable != null && enviroDeathable.IsDying)
		{
			isMoving = false;
			enabled = false;
			return;
		}
		EnableDeathCancel();
		timer -= Time.deltaTime;
		// timer counts down from the move duration, and timeScale is 1 divided by that duration.
		// For example, duration 0.5 and timer 0.2 give t = 1 - 0.4 = 0.6.
		float t = Mathf.Clamp01(1.0f - timer * timeScale);
		Vector3 P;
		if(isFloating)
		{
			P = _pushData.GetFloatPos(startPos, endPos, Vector3.up, t);
		}
		else
		{
			P = Vector3.Lerp(startPos, endPos, t);
		}
		SetPos(P);
		if(timer <= 0.0f)
		{
			DoStopDamage();
			StopDeathCancel();
			if(floatEffect != null)
			{
				if(floatEffect.IsValid)
				{
					floatEffect.Object.Stop();
				}
				floatEffect = null;
			}
			bool startedMove = false;
			// A float ends here by restoring the collision layer, and startedMove records that a
			// chained slide must apply the slide layer again.
			if(isFloating)
			{
				ResetCollLayer();
				startedMove = true;
			}
			// isMoving is read again after the stop-damage and effect calls above.
			if(!isMoving)
			{
				return;
			}
			if(KeepSliding)
			{
				isFloating = false;
				// Chaining needs a meaningful last move to take a direction from; the next target
				// is one cell ahead when snapping, otherwise _slideTraceLength ahead.
				if((endPos - startPos).sqrMagnitude > 0.1f)
				{
					Vector3 dirVec = (endPos - startPos).normalized;
					Vector3 slideTarget;
					if(_snapToGrid)
					{
						slideTarget = endPos + dirVec;
						slideTarget = GridSnap(slideTarget);
					}
					else
					{
						slideTarget = endPos + dirVec * _slideTraceLength;
					}
					if(CanSlideTo(slideTarget))
					{
						startPos = endPos;
						endPos = slideTarget;
						float time;
						if(_snapToGrid)
						{
							time = _pushData.SlideTime;
						}
						else
						{
							time = _pushData.SlideTime * _slideTraceLength;
						}
						timeScale = 1.0f / time;
						// timer is zero or below here, and the overshoot carries into the next
						// segment. With SlideTime 0.25 and timer -0.05, timeScale is 4, the block
						// is placed 0.2 of the way along, and timer becomes 0.2.
						SetPos(Vector3.Lerp(startPos, endPos, -timer * timeScale));
					
						timer = time + timer;
						if(startedMove)
						{
							SetMoveCollLayer();
						}
						UpdateSlideEffect();
						return;
					}
				}
			}
			// No chain: restore collision and hits, stop effects, report the stop and go idle.
			ResetCollLayer();
			ResetHit();
			
			StopSlideEffect();
			SendStopEvents();
			isMoving = false;
			enabled = false;
		}
	}
	
	Component IPushable.PushTarget
	{
		get { return this; }
	}
	
	bool IPushable.CanBePushed(Pushable.PushData data)
	{
		// Refuses while a move is still running.
		if(enabled)
		{
			return false;
		}
		if(data.mode == Pushable.PushMode.Float && _canFloat)
		{
			// Refuses when a 0.9-sized box at the block overlaps the start-check layer for this
			// mode.
			return !PhysicsUtility.CheckBox(transform.position, Vector3.one * 0.9f, _pushData.FloatStartLayer, true);
		}
		else if(data.mode == Pushable.PushMode.Slide && _canPush)
		{
			if(!_diagonalPush && !CheckPushNormal(data.dir))
			{
				return false;
			}
			return !PhysicsUtility.CheckBox(transform.position, Vector3.one * 0.9f, _pushData.PushStartLayer, true);
		}
		return false;
	}
	
	bool IPushable.HandlePush(Pushable.PushData data)
	{
		forceEndSlide = false;
		if(floatEffect != null && floatEffect.IsValid)
		{
			floatEffect.Object.Stop();
		}
		isFloating = false;
		// Default duration for a slide push; a float overrides it below, and timeScale is taken
		// after.
		timer = _keepSliding ? _pushData.SlideTime : _pushData.PushTime;
		if(data.mode == Pushable.PushMode.Float)
		{
			isFloating = true;
			timer = _pushData.FloatTime;
			if(_pushData.FloatEffect != null)
			{
				BaseEffect.EffectData effectData = new BaseEffect.EffectData();
				effectData.target = transform;
				floatEffect = EffectFactory.Instance.CreateEffect<BaseEffect>(_pushData.FloatEffect, effectData);
			}
		}
		timeScale = 1.0f / timer;
		startPos = transform.position;
		if(_snapToGrid)
		{
			// Each horizontal axis becomes +dist, -dist or 0 through CopySign before snapping. For
			// example, dir (0.7,0,0.7) with dist 1 gives an offset of (1,0,1).
			Vector3 offs = data.dir * data.dist;
			float dist = data.dist;
			offs.x = CopySign(dist, data.dir.x);
			offs.z = CopySign(dist, data.dir.z);
			endPos = GridSnap(startPos + offs);
		}
		else
		{
			endPos = startPos + data.dir * data.dist;
		}
		TraceHitFunc func = savedFunc;
		func.Setup(gameObject, data.pusher.gameObject, startPos, endPos, _snapToGrid);
		// The sweep is raised half a unit above the block's position.
		BC_Tracing.Instance.ConvexCastAll(TraceBox, startPos + Vector3.up * 0.5f, endPos + Vector3.up * 0.5f, func, _pushData.GetCheckLayer(data.mode), false);
		endPos = func.endPos;
		// A move whose squared length is 0.05 or less (under about 0.22 units) does not count as a
		// push. It returns false and drops the float effect.
		if((startPos - endPos).sqrMagnitude > 0.05f)
		{
			enabled = true;
			isMoving = true;
			if(isFloating)
			{
				SetFloatCollLayer();
			}
			else
			{
				SetMoveCollLayer();
			}
			// Any earlier canceller is released before a new one is taken for this move.
			StopDeathCancel();
			EnableDeathCancel();
			EffectFactory.Instance.PlayQuickEffect(_startEffect, transform.position, data.dir, null);
			DisableHit();
			UpdateSlideEffect();
			SendMoveEvents();
			return true;
		}
		if(floatEffect != null && floatEffect.IsValid)
		{
			floatEffect.Object.Stop();
		}
		floatEffect = null;
		return false;
	}
	
	BaseQuickEffect ITeleportable.OverrideInEffect { get { return null; } }
	BaseQuickEffect ITeleportable.OverrideOutEffect { get { return null; } }

	void ITeleportable.GetTeleportVector(out Vector3 dir, out Vector3 pos)
	{
		if(isMoving)
		{
			dir = (endPos - startPos).normalized;
		}
		else
		{
			dir = transform.forward;
		}
		pos = transform.position;
	}
	
	bool ITeleportable.Teleport(Teleporting.Data data)
	{
		if(isMoving)
		{
			// The remaining move keeps its length, is rotated when the teleport rotates, and is
			// then swept again from the new start.
			Vector3 offs = data.GetAdjustedTarget(startPos) - startPos;
			Vector3 newMove = endPos - startPos;
			if(data.rotate)
			{
				newMove = data.GetTransformedDir(newMove);
			}
			Vector3 old = startPos;
			startPos += offs;
			endPos = startPos + newMove;
			if(_snapToGrid)
			{
				endPos = GridSnap(endPos);
			}
			TraceHitFunc func = savedFunc;
			func.Setup(gameObject, null, startPos, endPos, _snapToGrid, true);
			Pushable.PushMode mode = isFloating ? Pushable.PushMode.Float : Pushable.PushMode.Slide;
			if(BC_Tracing.Instance.ConvexCastAll(TraceBox, startPos + Vector3.up * 0.5f, endPos + Vector3.up * 0.5f, func, _pushData.GetCheckLayer(mode), false))
			{
				// When blocked, the block returns to its old start and timer is set to 0, so the
				// next update ends the move. forceEndSlide stops CanSlideTo from chaining.
				startPos = old;
				endPos = old;
				transform.position = old;
				timer = 0.0f;
				forceEndSlide = true;
				return false;
			}
			endPos = func.endPos;
		}
		else
		{
			transform.position = data.GetAdjustedTarget(transform.position);
		}
		return true;
	}
	
	public bool KeepSliding { get { return _keepSliding; } set { _keepSliding = value; } }
	
	private void SetupFloatColl()
	{
		BC_Collider coll = PhysicsUtility.GetChildCollider(owner.gameObject, false);
		if(coll != null)
		{
			collisionReset = new CollisionResetHelper(coll, new Vector3(0, 0.1f, 0));
		}
	}
	
	private void SetFloatCollLayer()
	{
		collisionReset.SetIgnoreLayer(_pushData.FloatIgnoreLayer);
	}
	
	private void SetMoveCollLayer()
	{
		collisionReset.SetIgnoreLayer(_pushData.SlideIgnoreLayer);
	}
	
	private void ResetCollLayer()
	{
		collisionReset.ResetLayer(true);
	}
	
	private void DisableHit()
	{
		if(hittable != null)
		{
			disableHitTag = hittable.PushDisableTag();
		}
	}
	
	private void ResetHit()
	{
		if(disableHitTag != null)
		{
			disableHitTag.Free();
			disableHitTag = null;
		}
	}
	
	/// <summary>
	/// Hands a running move to the replacing object's pushable so it continues. If this object is
	/// dying, the copy stops on its next update.
	/// </summary>
	protected override void DoReplaced(RoomObject replace)
	{
		if(isMoving)
		{
			RoomPushable o = replace.GetComponentInChildren<RoomPushable>();
			if(o != null)
			{
				o.isMoving = isMoving;
				o.isFloating = isFloating;
				o.timer = timer;
				o.timeScale = timeScale;
				o.startPos = startPos;
				o.endPos = endPos;
				o.enabled = true;
				if(enviroDeathable != null && enviroDeathable.IsDying)
				{
					o.isMoving = false;
				}
			}
		}
	}
	
	private void SendMoveEvents()
	{
		if(_moveTrigger != null)
		{
			_moveTrigger.Moved();
		}
	}
	
	private void SendStopEvents()
	{
		if(_moveTrigger != null)
		{
			_moveTrigger.Stopped();
		}
	}
	
	private void DoStopDamage()
	{
		if(_stopDamager != null)
		{
			_stopDamager.SendDamage();
		}
	}
	
	private void SetPos(Vector3 P)
	{
		if(controller != null)
		{
			controller.MovePosition(P);
		}
		else
		{
			transform.position = P;
		}
	}
	
	private void UpdateSlideEffect()
	{
		if(pushEffect == null && _slideEffect != null)
		{
			BaseEffect.EffectData effectData = new BaseEffect.EffectData();
			effectData.target = transform;
			pushEffect = EffectFactory.Instance.CreateEffect<BaseEffect>(_slideEffect, effectData);
		}
	}
	
	private void StopSlideEffect()
	{
		var slide = pushEffect;
		pushEffect = null;
		if(slide != null && slide.IsValid)
		{
			slide.Object.Stop();
		}
	}
	
	private bool CheckPushNormal(Vector3 dir)
	{
		float f, u, r;
		f = Mathf.Abs(Vector3.Dot(dir, transform.forward));
		u = Mathf.Abs(Vector3.Dot(dir, transform.up));
		r = Mathf.Abs(Vector3.Dot(dir, transform.right));
		// Accepts only directions that are near-aligned or near-perpendicular to every local axis:
		// each |dot| must be below 0.125 or above 0.875. A 45-degree push gives about 0.707 and is
		// refused.
		return !(f >= MinVal && f <= MaxVal || u >= MinVal && u <= MaxVal || r >= MinVal && r <= MaxVal);
	}
	
	/// <summary>
	/// Rounds X and Z to whole units and leaves Y unchanged.
	/// </summary>
	private static Vector3 GridSnap(Vector3 P)
	{
		P.x = Mathf.Round(P.x);
		P.z = Mathf.Round(P.z);
		return P;
	}
	
	private static float CopySign(float x, float s)
	{
		// Returns x, -x or 0 by the sign of s with a 0.45 dead zone; for example, s = 0.3 gives 0.
		return x * (s > 0.45f ? 1.0f : (s < -0.45f ? -1.0f : 0.0f));
	}
	
	/// <summary>
	/// Blocked after a failed teleport, or when the sweep from endPos to P meets anything on the
	/// wall layer.
	/// </summary>
	private bool CanSlideTo(Vector3 P)
	{
		if(forceEndSlide)
		{
			return false;
		}
		TraceHitFunc func = savedFunc;
		func.Setup(gameObject, null, endPos, P, _snapToGrid, true);
		BC_Tracing.Instance.ConvexCastAll(TraceBox, endPos + Vector3.up * 0.5f, P + Vector3.up * 0.5f, func, _pushData.WallCheckLayer, false);
		return func.hitObject == null;
	}
	
	private BC_AABB TraceBox
	{
		get
		{
			// Built once, so later changes to _traceBoxSize are not seen.
			if(savedBox == null)
			{
				savedBox = new BC_AABB(Vector3.zero, Vector3.one * _traceBoxSize);
			}
			return savedBox;
		}
	}
	
	private void EnableDeathCancel()
	{
		// At most one canceller is held; StopDeathCancel releases it.
		if(deathCanceller == null && enviroDeathable != null)
		{
			deathCanceller = enviroDeathable.PushCanceller(null);
		}
	}
	
	private void StopDeathCancel()
	{
		if(deathCanceller != null)
		{
			deathCanceller.Stop();
			deathCanceller = null;
		}
	}
}
