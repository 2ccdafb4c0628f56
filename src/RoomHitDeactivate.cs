/*
 * Switches two object lists on a hit: every _deactivate object goes off and every _activate object
 * comes on. When _updateOnStart is set, room activation applies the opposite, pre-hit layout.
 */
using UnityEngine;

[AddComponentMenu( "Ittle 2/Room/Hittables/Room hit deactivate" )] 
public class RoomHitDeactivate : RoomHitListener {
	[SerializeField] private GameObject[] _deactivate = null;
	[SerializeField] private GameObject[] _activate = null;
	[SerializeField] private bool _updateOnStart = true;

	protected override void DoActivate( LevelRoom room ) {
		if( _updateOnStart )
			ActivateObjs( true );
	}

	/// <summary>
	/// true gives the pre-hit layout and false the hit layout. Both arrays must be non-null because
	/// they are read without a check.
	/// </summary>
	private void ActivateObjs( bool active ) {
		for( int i = 0; i < _deactivate.Length; i++ )
			if( _deactivate[i] != null )
				_deactivate[i].SetActive( active );

		for( int i = 0; i < _activate.Length; i++ )
			if( _activate[i] != null )
				_activate[i].SetActive( !active );
	}

	public override bool HandleHit( ref HitData data, ref HitResult inResult ) {
		ActivateObjs( false );
		return true;
	}
}
