/*
 * On each hit, fires the target trigger, first unfiring it when _resetOnFire is set.
 */
using UnityEngine;

[AddComponentMenu( "Ittle 2/Room/Hittables/Room hit fire trigger" )]
public class RoomHitFireTrigger : RoomHitListener {
	[SerializeField] private RoomTrigger _target;
	[SerializeField] private bool _resetOnFire = false;

	public override bool HandleHit( ref HitData data, ref HitResult inResult ) {
		if( _target != null ) {
			if( _resetOnFire )
				_target.Unfire();

			_target.Fire();
		}

		return true;
	}
};
