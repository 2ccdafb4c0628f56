/*
 * Drives a projectile through launch, per-frame flight and shutdown. Awake collects the
 * ProjectileComponents returned by GetComponentsInChildren, and each later stage is passed on to
 * them. Activate stores the launch data, starts the effects, resets the per-launch state and rolls
 * a speed. Each update ticks the lifetime and asks the mover to step, and either one can end the
 * flight through Deactivate. Deactivate cleans up and raises OnDisabled, but the GameObject is
 * only hidden on the following update. PushHitEvent settles hits against the registered listeners,
 * and SendDeflectEvent settles deflections against ProjDeflectEvent children.
 */
using UnityEngine;
using System.Collections.Generic;


[AddComponentMenu( "Ittle 2/Projectiles/Projectile base" )]
public class Projectile : UpdateBehaviour, IBaseUpdateable, IUpdatable {
	public delegate void OnEventFunc( Projectile proj );
	public delegate HitResult OnHitFunc( AttackUtility.HitInput hit );

	public enum HitResult { Neutral, ForceStop, CancelStop }
	public enum DeflectResult { Neutral, ForceKill, IgnoreDeflect }

	[SerializeField] private BaseEffect _trailEffect = null;
	[SerializeField] private BaseQuickEffect _spawnEffect = null;
	[SerializeField] private BaseQuickEffect _despawnEffect = null;
	[SerializeField] private float _speed = 1.0f;
	/// <summary>
	/// _maxSpeed only matters when it is greater than _speed. In that case each launch picks a
	/// random speed in that range; for example, 4 and 6 give a value from 4 to 6.
	/// </summary>
	[SerializeField] private float _maxSpeed = 0;
	[SerializeField] private float _lifetime = 1.0f;
	[SerializeField] private bool _rotateToDir = true;
	[SerializeField] private bool _killOnHit = true;
	[SerializeField] private bool _killOnOwner = false;
	[SerializeField] private GameObject _self = null;
	[SerializeField] private GameAction _onDespawn = null;

	/// <summary>
	/// Subscriptions are stored in state, and Activate replaces state with a new State. Any
	/// handlers added before a launch are therefore lost, so subscribe after Activate.
	/// </summary>
	public event OnEventFunc OnDisabled {
		add { state.OnDisabled += value; }
		remove { state.OnDisabled -= value; }
	}


	struct State {
		public float lifeTimer;
		public float speed;

		public event OnEventFunc OnDisabled;

		public void SendDisabled( Projectile proj ) { if( OnDisabled != null ) OnDisabled( proj ); }
	};

	private List<ProjectileComponent> components;
	private ProjectileMover mover;
	private PriorityList<OnHitFunc> hitListeners = new PriorityList<OnHitFunc>();
	private PoolReference<BaseEffect> trailEffect;

	private ProjectileData currData;
	private State state;

	/// <summary>
	/// Deactivate sets this flag. It makes the next update hide the object instead of moving it,
	/// and it makes later Deactivate calls return at once.
	/// </summary>
	private bool killNextFrame;

	void IUpdatable.UpdateObject() {
		if( killNextFrame ) {
			gameObject.SetActive( false );
			return;
		}

		// DoUpdate is evaluated first, so the mover still steps on the frame the timer runs out.
		// With a lifetime of 1 and 0.4 s frames, the timer goes 0.6, 0.2, then -0.2, ending the
		// flight on the third update.
		state.lifeTimer -= Time.deltaTime;
		if( !DoUpdate() || state.lifeTimer <= 0 )
			Deactivate();
	}

	void Awake() {
		if( _self == null )
			_self = gameObject;

		// Each component is bound to this projectile only once, here. Activate, UpdateData and
		// Deactivate all iterate this same list afterwards.
		components = new List<ProjectileComponent>( GetComponentsInChildren<ProjectileComponent>() );
		for( int i = 0; i < components.Count; i++ ) {
			var comp = components[i];
			comp.Enable( this );

			var mover = comp as ProjectileMover;
			if( mover != null )
				this.mover = mover; // takes last on conflict
		}
	}

	protected virtual void DoActivate( ProjectileData data, float speed ) { }
	protected virtual void DoUpdateData( ProjectileData data, float speed ) { }
	protected virtual void DoDeactivate() { }

	public ProjectileMover MainMover { get { return mover; } }

	public struct ProjectileData {
		public HitData damage;
		public int traceLayer;
		public Vector3 dir;
		public Component owner;
		public float power;
		public Transform target;

		public ProjectileData( HitData damage, int traceLayer, Vector3 dir, Component owner, float power = 1f, Transform target = null ) {
			this.damage = damage;
			this.traceLayer = traceLayer;
			this.dir = dir;
			this.owner = owner;
			this.power = power;
			this.target = target;
		}
	};

	/// <summary>
	/// The spawn effect reads transform.position as it stands, so the caller must place the object
	/// before calling this.
	/// </summary>
	public void Activate( ProjectileData pData ) {
		killNextFrame = false;
		currData = pData;
		gameObject.SetActive( true );
		if( _rotateToDir )
			transform.localRotation = Quaternion.LookRotation( pData.dir, Vector3.up );

		if( _trailEffect != null ) {
			BaseEffect.EffectData effect = new BaseEffect.EffectData();
			effect.target = this.transform;

			trailEffect = EffectFactory.Instance.CreateEffect<BaseEffect>( _trailEffect, effect );
		}

		if( _spawnEffect != null ) {
			BaseQuickEffect.EffectData effect = new BaseQuickEffect.EffectData();
			effect.pos = transform.position;
			effect.normal = pData.dir;

			EffectFactory.Instance.PlayQuickEffect( _spawnEffect, effect );
		}

		// Replacing state clears the previous launch's timer, speed and OnDisabled subscribers.
		// The speed is then set before the components receive it.
		state = new State();
		state.lifeTimer = _lifetime;
		if( _maxSpeed > _speed )
			state.speed = Random.Range( _speed, _maxSpeed );
		else
			state.speed = _speed;

		for( int i = 0; i < components.Count; i++ )
			components[i].Activate( pData, state.speed );

		DoActivate( pData, state.speed );
	}

	/// <summary>
	/// The speed rolled at Activate is kept, not rolled again. It is forwarded together with the
	/// new data.
	/// </summary>
	public void UpdateData( ProjectileData pData ) {
		currData = pData;

		if( _rotateToDir )
			transform.localRotation = Quaternion.LookRotation( pData.dir, Vector3.up );

		for( int i = 0; i < components.Count; i++ )
			components[i].UpdateData( pData, state.speed );

		DoUpdateData( pData, state.speed );
	}

	/// <summary>
	/// Updates only the direction, useful for homing projectiles and such.
	/// </summary>
	/// <param name="dir">Direction.</param>
	public void UpdateDir( Vector3 dir ) {
		// Unlike UpdateData, this does not notify the components; only currData.dir and the facing
		// change.
		currData.dir = dir;

		if( _rotateToDir )
			transform.localRotation = Quaternion.LookRotation( dir, Vector3.up );
	}

	/// <summary>
	/// Cleanup runs in this order: subclass hook, components, trail, despawn effect, despawn
	/// action, and finally OnDisabled.
	/// </summary>
	public void Deactivate() {
		if( killNextFrame )
			return;

		DoDeactivate();

		for( int i = 0; i < components.Count; i++ )
			components[i].Deactivate();

		// Clearing the reference after stopping the trail means a later launch or check will not
		// touch the old trail.
		if( trailEffect != null && trailEffect.IsValid ) {
			trailEffect.Object.Stop();
			trailEffect = null;
		}

		EffectFactory.Instance.PlayQuickEffect( _despawnEffect, transform.position, null );

		if( _onDespawn != null ) {
			// The despawn action receives the final position and the current data's owner.
			GameAction.ActionData actionData = new GameAction.ActionData( transform.position, 1, null, currData.owner );
			_onDespawn.Execute( actionData );
		}

		killNextFrame = true;
		state.SendDisabled( this );
	}

	public bool PushHitEvent( AttackUtility.HitInput hit ) {
		// By default the projectile dies only when _killOnHit is set and the hit object is not
		// _self. The owner is also spared unless _killOnOwner is set, and a null owner never
		// prevents the kill.
		bool shouldKill = _killOnHit && hit.gameObject != _self && ( _killOnOwner || currData.owner == null || currData.owner.gameObject != hit.gameObject );
		// Listeners run from the last index down. The first ForceStop returns true immediately,
		// skipping the rest. CancelStop only clears the default, so a ForceStop from a later-run
		// listener still wins.
		for( int i = hitListeners.Count - 1; i >= 0; i-- ) {
			var result = hitListeners[i]( hit );
			if( result == HitResult.ForceStop )
				return true;
			if( result == HitResult.CancelStop )
				shouldKill = false;
		}

		return shouldKill;
	}
	public ProjectileData CurrentData { get { return currData; } set { currData = value; } }

	/// <summary>
	/// Without a mover, nothing ends the flight early; only the lifetime stops it.
	/// </summary>
	protected bool DoUpdate() {
		if( mover != null )
			return mover.UpdateMove();

		return true;
	}

	public void RegHitListener( int prio, OnHitFunc onHit ) { hitListeners.Add( prio, onHit ); }

	private ProjDeflectEvent[] deflectEvents;
	public DeflectResult SendDeflectEvent( Projectile deflector ) {

		// The handlers are looked up on the first deflection and cached from then on.
		if( deflectEvents == null )
			deflectEvents = GetComponentsInChildren<ProjDeflectEvent>();

		bool foundKill = false;
		// The first ForceKill or IgnoreDeflect in array order decides the result. IgnoreDeflect
		// returns without deactivating, while ForceKill deactivates this projectile.
		for( int i = 0; i < deflectEvents.Length; i++ ) {
			var result = deflectEvents[i].GotDeflected( deflector );
			if( result == DeflectResult.ForceKill ) {
				foundKill = true;
				break;
			} else if( result == DeflectResult.IgnoreDeflect ) {
				return DeflectResult.IgnoreDeflect;
			}
		}

		if( foundKill ) {
			Deactivate();
			return DeflectResult.ForceKill;
		}

		return DeflectResult.Neutral;
	}
};
