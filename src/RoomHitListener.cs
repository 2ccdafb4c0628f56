/*
 * Base for hit reactions on a room object. While enabled, it registers itself with the
 * RoomHittable on the same GameObject and reports _prio as Priority. DoEnable caches the hittable
 * and then calls OnEnable directly, so registration happens once the hittable is known; earlier
 * OnEnable calls find none and skip.
 */
using UnityEngine;

public abstract class RoomHitListener : RoomObjectComponent, HittableObjectData.IHitListener {
	[SerializeField] private int _prio = 0;

	private RoomHittable hittable;

	protected override void DoEnable( RoomObject owner ) {
		hittable = GetComponent<RoomHittable>();
		OnEnable();
	}

	public int Priority { get { return _prio; } }

	public abstract bool HandleHit( ref HitData data, ref HitResult inResult );

	protected override void OnEnable() {
		base.OnEnable();
		if( hittable != null )
			hittable.RegisterListener( this );
	}

	protected override void OnDisable() {
		if( hittable != null )
			hittable.UnregisterListener( this );
		base.OnDisable();
	}
};
