/*
 * Plays the named animation on each hit, preferring an EntityAnimator over a legacy Animation. If
 * neither is assigned, both are looked up on this GameObject when the component is enabled.
 */
using UnityEngine;

[AddComponentMenu( "Ittle 2/Room/Hittables/Room hit animation" )]
public class RoomHitAnimation : RoomHitListener {
	[SerializeField] private string _anim;
	[SerializeField] private Animation _animator;
	[SerializeField] private EntityAnimator _entityAnimator;

	protected override void DoEnable( RoomObject owner ) {
		base.DoEnable( owner );
		if( _animator == null && _entityAnimator == null ) {
			_entityAnimator = GetComponent<EntityAnimator>();
			_animator = GetComponent<Animation>();
		}
	}

	public override bool HandleHit( ref HitData data, ref HitResult inResult ) {
		if( _entityAnimator != null ) {
			_entityAnimator.PlayAnim( _anim, 0 );
		} else if( _animator != null ) {
			_animator.Play( _anim );
		}

		// Returns true whether or not an animator was found.
		return true;
	}
}
