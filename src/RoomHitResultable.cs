/*
 * Rewrites the hit result on each hit according to the _setMode flags. The result mode, named
 * integer keys and knockback are each set independently. For example, HitMode | HitKnockback
 * (value 5) sets the mode and knockback but leaves the keys untouched.
 */
using UnityEngine;

[AddComponentMenu( "Ittle 2/Room/Hittables/Room hit resultable" )] 
public class RoomHitResultable : RoomHitListener {
	[System.Flags]
	public enum Mode {
		None = 0,
		HitMode = 1,
		HitVar = 1 << 1,
		HitKnockback = 1 << 2,
	};

	[System.Serializable]
	private class VarData {
		public string name = string.Empty;
		public int value;
	};


	[SerializeField, BitMask( typeof( Mode ) )] private Mode _setMode;
	[SerializeField] private HitResult.ResultMode _hitMode;
	[SerializeField] private VarData[] _vars;
	[SerializeField] private float _knockback;


	public override bool HandleHit( ref HitData data, ref HitResult inResult ) {
		if( (_setMode & Mode.HitMode) != 0 )
			inResult.result = _hitMode;

		// Each name and value pair is passed to SetDataKey in array order.
		if( (_setMode & Mode.HitVar) != 0 && _vars != null ) {
			for( int i = 0; i < _vars.Length; i++ )
				inResult.SetDataKey( _vars[i].name, _vars[i].value );
		}

		if( (_setMode & Mode.HitKnockback) != 0 )
			inResult.knockback = _knockback;

		// Always returns true, whatever flags are set.
		return true;
	}
};
