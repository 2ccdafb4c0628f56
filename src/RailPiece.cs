/*
 * A rail segment linked to neighbours through _next and _prev. It maps a parameter t from 0 to 1
 * onto a linear, cubic or snapping path between its _start and _end transforms. UpdateOnRail
 * advances a traveller's t and carries any overflow onto neighbouring pieces. It also reports the
 * named events crossed along the way to a listener. Every piece adds itself to a static list in
 * Awake, which GetRailAtPos searches.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]

public class RailPiece : MonoBehaviour {
	public interface IEventListener {
		void EventFired( RailPiece rail, string eventName );
	}

	public enum Mode { Linear, Cubic, Snap }

	[SerializeField] private RailPiece _next = null;
	[SerializeField] private RailPiece _prev = null;
	[SerializeField] private Transform _start = null;
	[SerializeField] private Transform _end = null;
	[SerializeField] private Mode _mode;
	[SerializeField] private PosEvent[] _events;
	[SerializeField] private bool _updateConns = false;
	[SerializeField] private float _m = 1.0f;

	private static List<RailPiece> allRails = new List<RailPiece>();


	/// <summary>
	/// Unlike GetPositions, this requires both _start and _end to be assigned.
	/// </summary>
	public void GetVectors( out Vector3 P0, out Vector3 D0, out Vector3 P1, out Vector3 D1 ) {
		P0 = _start.position;
		D0 = _start.forward;
		P1 = _end.position;
		D1 = _end.forward;
	}

	public void GetPositions( out Vector3 P0, out Vector3 P1 ) {
		P0 = _start != null ? _start.position : transform.position;
		P1 = _end != null ? _end.position : transform.position;
	}

	public static RailPiece GetRailAtPos( Vector3 P ) {
		// Searches the most recently registered piece first. It returns an active piece whose
		// origin lies within 0.5 units of P; 0.25 is that distance squared.
		for( int i = allRails.Count - 1; i >= 0; i-- ) {
			var rail = allRails[i];
			if( rail.gameObject.activeInHierarchy )
				if( (rail.transform.position - P).sqrMagnitude < 0.25f )
					return rail;
		}

		return null;
	}

	/// <summary>
	/// Fires each event with oldT &lt;= t &lt; newT. When moving backward, the bounds are swapped
	/// and flip events are mirrored. For example, a flip event at 0.3, passed from 0.8 down to 0.6,
	/// becomes 0.7 and fires.
	/// </summary>
	private static void CheckEvents( RailPiece rail, IEventListener listener, float oldT, float newT ) {
		var events = rail._events;
		if( events != null && listener != null ) {
			bool flip = false;
			if( newT < oldT ) {
				Utility.Swap( ref newT, ref oldT );
				flip = true;
			}

			for( int i = events.Length - 1; i >= 0; i-- ) {
				var eve = events[i];
				float when = eve.t;
				if( flip && eve.flip ) {
					when = 1 - when;
				}

				if( oldT <= when && newT > when ) {
					listener.EventFired( rail, eve.eventName );
				}
			}
		}
	}

	/// <summary>
	/// When t leaves 0..1, this piece's events are checked up to the unwrapped t first. oldT is
	/// then shifted by one so that the check on the new piece starts from the wrapped value. For
	/// example, oldT 0.9 and t 1.2 fire this piece's events in [0.9,1.2), then t becomes 0.2 on
	/// _next and its events in [-0.1,0.2) fire.
	/// </summary>
	public static bool UpdateOnRail( ref RailPiece rail, float oldT, float t, out Vector3 P, out Vector3 D, out float newT, IEventListener listener = null ) {
		if( t > 1.0f ) {
			CheckEvents( rail, listener, oldT, t );

			oldT--;
		} else if( t < 0.0f ) {
			CheckEvents( rail, listener, oldT, t );

			oldT++;
		}

		while( t > 1.0f && rail != null ) {
			t--;
			rail = rail._next;
		}

		while( t < 0.0f && rail != null ) {
			t++;
			rail = rail._prev;
		}

		if( rail != null ) {
			rail.GetVectorsAtTime( t, out P, out D );
			newT = t;
			CheckEvents( rail, listener, oldT, t );
			return true;
		}

		// Running off either end of the chain returns false with zeroed outputs. The caller's rail
		// is left null.
		P = D = Vector3.zero;
		newT = 0;
		return false;
	}

	private void CalcVectorsAtTime( Vector3 P0, Vector3 D0, Vector3 P1, Vector3 D1, float t, out Vector3 P, out Vector3 D ) {
		// This is the cubic Hermite basis, with _m scaling both end tangents. At t 0.5, ct0 and
		// ct2 are 0.5, ct1 is 0.125 and ct3 is -0.125. The direction is only a linear blend of the
		// end directions, not the curve's tangent.
		if( _mode == Mode.Cubic ) {
			float t2 = t * t;
			float t3 = t2 * t;
			float ct0 = 2.0f * t3 - 3.0f * t2 + 1.0f;
			float ct1 = t3 - 2.0f * t2 + t;
			float ct2 = -2.0f * t3 + 3.0f * t2;
			float ct3 = t3 - t2;

			float m = _m;
			///// Position
			P = P0 * ct0 + D0 * (ct1 * m) + P1 * ct2 + D1 * (ct3 * m);

			D = Vector3.Lerp( D0, D1, t );
		} else if( _mode == Mode.Snap ) {
			Vector3 snap = P0 + D0 * 0.5f;
			if( t < 0.5f ) {
				t *= 2.0f;
				P = Vector3.Lerp( P0, snap, t );
				D = D0;
			} else {
				t -= 0.5f;
				t *= 2.0f;
				P = Vector3.Lerp( snap, P1, t );
				D = D1;
			}
		} else {
			// The whole piece uses the normalized average of both end directions.
			P = Vector3.Lerp( P0, P1, t );
			D = (D0 + D1).normalized;
		}
	}
	public void GetVectorsAtTime( float t, out Vector3 P, out Vector3 D ) {
		Vector3 P0, D0, P1, D1;
		GetVectors( out P0, out D0, out P1, out D1 );
		CalcVectorsAtTime( P0, D0, P1, D1, t, out P, out D );
	}
	/// <summary>
	/// Der is a central difference over t ± 0.05 that approximates the position's rate of change.
	/// Near the ends it samples this piece's formula slightly outside 0..1.
	/// </summary>
	public void GetVectorsAtTime( float t, out Vector3 P, out Vector3 D, out Vector3 Der ) {
		Vector3 P0, D0, P1, D1;
		GetVectors( out P0, out D0, out P1, out D1 );
		CalcVectorsAtTime( P0, D0, P1, D1, t, out P, out D );

		Vector3 t2p, t2d;
		Vector3 t4p;
		CalcVectorsAtTime( P0, D0, P1, D1, t - 0.05f, out t2p, out t4p );
		CalcVectorsAtTime( P0, D0, P1, D1, t + 0.05f, out t2d, out t4p );

		Der = (t2d - t2p) / 0.1f;
	}

	void Awake() {
		allRails.Add( this );
	}

	void OnDestroy() {
		allRails.Remove( this );
	}

	[System.Serializable]
	public class PosEvent {
		public float t;
		public string eventName;
		public bool flip;
	}
};
