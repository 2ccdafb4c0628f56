/*
 * Makes HandleHit return false depending on the hit's damage types. Without _invert, false comes
 * when any damage entry has a listed type; with _invert, it comes only when none do.
 */
using UnityEngine;

[AddComponentMenu( "Ittle 2/Room/Hittables/Room hit immune" )]
public class RoomHitImmune : RoomHitListener {
	[SerializeField] private DamageType[] _immuneTypes;

	[SerializeField] private bool _invert = false;

	private static bool MatchType( DamageType type, DamageType[] types ) {
		for( int i = 0; i < types.Length; i++ )
			if( types[i] == type )
				return true;

		return false;
	}

	/// <summary>
	/// For example, with the list {Fire} and a hit carrying Fire and Ice, the Fire entry matches.
	/// Matches then returns true, unless _invert is set.
	/// </summary>
	private bool Matches( HitData.DamageInstance.Data[] data ) {
		for( int i = 0; i < data.Length; i++ )
			if( MatchType( data[i].type, _immuneTypes ) )
				return !_invert;

		return _invert;
	}

	public override bool HandleHit( ref HitData data, ref HitResult inResult ) {
		if( Matches( data.GetDamageData() ) )
			return false;
		return true;
	}
};
