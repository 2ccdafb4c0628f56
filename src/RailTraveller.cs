/*
 * Moves the object along a chain of RailPiece objects, first attaching to a rail found at its own
 * position. Progress is the parameter pos, advanced each update by speed times frame time through
 * RailPiece.UpdateOnRail. The same call forwards crossed rail events to the matching _namedEvents.
 * At the end of the chain the traveller reverses or stops. An optional box cast between the old
 * and new positions can also stop it, which clears the rail and invokes _onStop. OnEnable resets
 * it to _speed at pos 0.
 */
using UnityEngine;

public class RailTraveller : UpdateBehaviour, RailPiece.IEventListener, IBaseUpdateable, IUpdatable {
	[SerializeField] private float _speed = 0;
	[SerializeField] private bool _reverseOnEnd = true;
	[SerializeField] private bool _rotate = true;
	[SerializeField] private bool _rotateToDir = true;
	[SerializeField] private bool _stopOnObstacle = true;
	[SerializeField] private LayerMask _traceLayer = new LayerMask();
	[SerializeField] private Vector3 _traceSize = Vector3.one;
	[SerializeField] private BetterEvent _onStop = null;
	[SerializeField] private NamedEvent[] _namedEvents = null;

	private bool triedGettingRail;

	private RailPiece rail;
	private float pos;
	private float speed;

	void IUpdatable.UpdateObject() {
		if( rail != null ) {
			Vector3 nextP, nextD;
			var lastRail = rail;
			// The call may swap rail for a neighbour and writes the new pos. lastRail keeps the
			// piece to return to if the chain runs out.
			if( RailPiece.UpdateOnRail( ref rail, pos, pos + speed * Time.deltaTime, out nextP, out nextD, out pos, this ) ) {
				if( _stopOnObstacle ) {
					Vector3 oldP = transform.position;
					// The sweep happens before moving, so after a hit the object stays where it
					// was.
					if( CheckObstacle( oldP, nextP ) ) {
						Stop();
						return;
					}
				}

				transform.position = nextP;

				if( _rotate ) {
					// The flip follows the current speed sign, which changes at each reversal,
					// so the object faces its travel direction.
					if( _rotateToDir && speed < 0 )
						nextD = -nextD;

					transform.localRotation = Quaternion.LookRotation( nextD, Vector3.up );
				}
			} else {
				// Pins pos to the end it ran off (0 when moving backward, 1 when forward) and
				// flips speed. Movement resumes on the next update.
				if( _reverseOnEnd ) {
					rail = lastRail;
					if( speed < 0 )
						pos = 0;
					else
						pos = 1;
					
					speed *= -1;
				} else {
					Stop();
				}
			}
		} else if( !triedGettingRail ) {
			// A failed lookup retries every update. After Stop the flag stays set, so the
			// traveller does not reattach until it is re-enabled.
			rail = RailPiece.GetRailAtPos( transform.position );
			if( rail != null )
				triedGettingRail = true;
		}
	}

	void RailPiece.IEventListener.EventFired( RailPiece rail, string eventName ) {
		if( _namedEvents != null ) {
			// Every entry with a matching name is invoked, so duplicates all fire, in reverse
			// array order.
			for( int i = _namedEvents.Length - 1; i >= 0; i-- ) {
				var named = _namedEvents[i];
				if( named.eventName == eventName )
					if( named._event != null )
						named._event.Invoke();
			}
		}
	}

	void Stop() {
		rail = null;
		if( _onStop != null )
			_onStop.Invoke();
	}

	protected override void OnEnable() {
		base.OnEnable();
		triedGettingRail = false;
		pos = 0;
		rail = null;
		speed = _speed;
	}

	[System.Serializable]
	public class NamedEvent {
		public string eventName;
		public BetterEvent _event;
	}

	/// <summary>
	/// Records whether the cast touched any collider other than the ignored object.
	/// </summary>
	private class TraceFunc : IBC_TraceFunc {
		private GameObject ignore;
		public bool didHit;

		bool IBC_TraceFunc.HandleHit( BC_TraceHit hit ) {
			if( hit.collider.gameObject != ignore ) {
				didHit = true;
				return true;
			}
			return false;
		}

		public void Update( GameObject ignore ) {
			this.ignore = ignore;
			didHit = false;
		}
	};

	/// <summary>
	/// The box and trace handler are created once and then reused. Each check refreshes them with
	/// the current position and size.
	/// </summary>
	private BC_AABB savedBox;
	private TraceFunc savedTrace;
	private BC_Shape GetBox( Vector3 P ) {
		if( savedBox == null ) {
			savedBox = new BC_AABB( P, _traceSize * 0.5f );
		}

		savedBox.Update( P, _traceSize * 0.5f );
		return savedBox;
	}

	private TraceFunc GetTrace() {
		if( savedTrace == null ) {
			savedTrace = new TraceFunc();
		}

		savedTrace.Update( gameObject );
		return savedTrace;
	}

	private bool CheckObstacle( Vector3 from, Vector3 to ) {
		var trace = GetTrace();
		BC_Tracing.Instance.ConvexCastAll( GetBox( from ), from, to, trace, _traceLayer, false );
		return trace.didHit;
	}
};
