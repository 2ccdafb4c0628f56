/*
 * Base for AI states and the data passed between them. StateData carries a target, a chosen next
 * state and keyed values, plus pending clears and removals that Combine layers and FinalCombine
 * resolves. StartState runs the optional onStart action and folds its result into the caller's
 * data. It then attaches a canceller instance, either reused from the previous state or newly
 * enabled, and asks the subclass for a StateInstance. Each frame the instance's Update polls that
 * canceller before the subclass logic, and after a cancel GetNextState and GetNextStateData answer
 * from the canceller's result.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public abstract class AIState : AIComponent {
	public class StateData {
		/// <summary>
		/// Returned by Combine when both inputs are null, so those callers all get this one shared
		/// instance rather than a new one.
		/// </summary>
		public static readonly StateData Dummy = new StateData();

		public StateData() {
		
		}
		
		public StateData( string key, object value ) {
			data = new Dictionary<string, object>();
			data.Add(key, value);
		}

		public StateData( Entity target ) {
			this.target = target;
		}

		public StateData( AIState state ) {
			nextState = state;
		}

		public void AddData( string key, object value ) {
			if( data == null ) {
				data = new Dictionary<string, object>();
			}
			// Dictionary.Add throws if the key is already present in this instance.
			data.Add(key, value);
		}

		public void RemoveData( string key ) {
			if( removedKeys == null ) {
				removedKeys = new HashSet<string>();
			}
			// Only records the key; the value is dropped when this data goes through Combine or
			// FinalCombine.
			removedKeys.Add(key);
		}

		public void ClearTarget() {
			target = null;
			// The flag, not just the null, tells Combine to override an earlier target instead of
			// falling back to it.
			clearedTarget = true;
		}
		
		public void ClearNextState() {
			nextState = null;
			clearedState = true;
		}
		
		public Entity Target {
			get {
				return target;
			}
		}
		
		public AIState NextState {
			get {
				return nextState;
			}
		}
		
		public object GetData( string key ) {
			if( data == null ) {
				return null;
			}
			object ret;
			data.TryGetValue(key, out ret);
			return ret;
		}
		
		public T GetData<T>(string key) where T : class {
			return GetData (key) as T;
		}

		/// <summary>
		/// Layers b over a: b's target, next state and values win where set. Example: a has target
		/// X and hp=1, and b has hp=2 and removed key k. The result has target X, hp=2 and no k. If
		/// either side is null the other is returned as is, not copied.
		/// </summary>
		public static StateData Combine( StateData a, StateData b ) {
			if( a == null && b == null ) {
				return StateData.Dummy;
			} else if( a == null ) {
				return b;
			} else if( b == null ) {
				return a;
			}
			
			StateData ret = new StateData();
			
			// A cleared target in b blocks a's target, and the result keeps the flag so later
			// merges stay cleared.
			if( !b.clearedTarget ) {
				ret.target = b.target ?? a.target;
			}
			ret.clearedTarget |= b.clearedTarget;
			
			if( !b.clearedState ) {
				ret.nextState = b.nextState ?? a.nextState;
			}
			ret.clearedState |= b.clearedState;

			if( a.data != null || b.data != null ) {
				ret.data = new Dictionary<string, object>();
				
				if( a.data != null ) {
					foreach( KeyValuePair<string, object> kv in a.data ) {
						ret.data.Add(kv.Key, kv.Value);
					}
				}
				
				// overwrites a with b if applicable
				if( b.data != null ) {
					foreach( KeyValuePair<string, object> kv in b.data ) {
						ret.data[kv.Key] = kv.Value;
					}
				}

				// Removals from both sides are applied after the copy, so a key removed in a is
				// gone even if b sets it.
				if( b.removedKeys != null ) {
					foreach( string k in b.removedKeys ) {
						ret.data.Remove(k);
					}
				}
				
				if( a.removedKeys != null ) {
					foreach( string k in a.removedKeys ) {
						ret.data.Remove(k);
					}
				}
				
				// An emptied dictionary is set back to null so later null checks treat it as no
				// data.
				if( ret.data.Count == 0 ) {
					ret.data = null;
				}
			}

			// The removed keys are kept on the result too, so they also remove matching values
			// from data merged in later.
			if( b.removedKeys != null ) {
				ret.removedKeys = new HashSet<string>(b.removedKeys);
			}
			
			if( a.removedKeys != null ) {
				if( ret.removedKeys == null ) {
					ret.removedKeys = new HashSet<string>(a.removedKeys);
				} else {
					foreach( string k in a.removedKeys ) {
						ret.removedKeys.Add(k);
					}
				}
			}

			return ret;
		}
		
		/// <summary>
		/// Used when merged data is handed on: cleared flags become real nulls, and pending
		/// removals are applied and then dropped, so they no longer affect further merges.
		/// </summary>
		public static StateData FinalCombine( StateData a, StateData b ) {
			StateData ret = StateData.Combine (a, b);
			if( ret.clearedTarget ) {
				ret.clearedTarget = false;
				ret.target = null;
			}
			if( ret.clearedState ) {
				ret.clearedState = false;
				ret.nextState = null;
			}
			if( ret.removedKeys != null && ret.data != null ) {
				foreach( string key in ret.removedKeys ) {
					ret.data.Remove(key);
				}
			}
			ret.removedKeys = null;
			return ret;
		}

		private Dictionary<string, object> data;
		private HashSet<string> removedKeys;
		private Entity target;
		private AIState nextState;
		private bool clearedTarget, clearedState;
	}
	
	public abstract class StateInstance {
		public StateInstance(Entity entity, AIState state) {
			this.entity = entity;
			this.state = state;
		}
		
		protected abstract bool DoUpdate();
		
		protected virtual AIState DoGetNextState() {
			return state.GetNextState(entity);
		}
		
		public AIState GetNextState() {
			// After a cancel the canceller's result component is tried first; if it selects no
			// state, the normal next-state rule is used.
			if( didCancel && cancelComp != null ) {
				AIState s = AIStateSelector.SelectStateComponent(cancelComp, entity);
				if( s != null ) {
					return s;
				}
			}
			return DoGetNextState();
		}
		
		protected virtual StateData DoGetNextStateData() {
			return null;
		}
		
		public StateData GetNextStateData() {
			// After a cancel this returns the canceller's data, which may be null, and the
			// subclass is not asked.
			if( didCancel ) {
				return cancelData;
			}
			return DoGetNextStateData();
		}
		
		public virtual void Stop(AIState next, bool cancel) {
		
		}
		
		// Returns true if the state is done
		public bool Update() {
			// On the frame the canceller reports true, its result and data are saved, it is
			// stopped and detached, and this returns false without calling DoUpdate.
			if( canceller != null ) {
				if( canceller.Update() ) {
					didCancel = true;
					cancelComp = canceller.GetResult();
					cancelData = canceller.GetResultData();
					canceller.Stop();
					canceller = null;
					return false;
				}
			}

			return DoUpdate();
		}
		
		public Entity entity;
		public AIState state;
		public AIStateCanceller.CancellerInstance canceller;

		private AIComponent cancelComp;
		private StateData cancelData;
		private bool didCancel;
	}

	[SerializeField]
	private AIComponent _nextState;
	
	[SerializeField]
	private AIAction _onStart;
	
	[SerializeField]
	private AIStateCanceller _canceller;

	[SerializeField]
	private bool _resetCanceller;

	protected AIController controller;
	
	protected virtual AIState GetNextState(Entity forEnt) {
		return AIStateSelector.SelectStateComponent(_nextState, forEnt);
	}

	protected virtual void DoEnable( AIController ctrl ) {
	
	}
	
	public void Enable( AIController ctrl ) {
		controller = ctrl;
		DoEnable(ctrl);
	}
	
	protected abstract StateInstance DoStartState( Entity entity, AIState prev, StateData data );
	
	/// <summary>
	/// If onStart returns a result with stop set, this returns null and makes no instance. An
	/// exception in onStart is logged and startup continues with the data unchanged. data is passed
	/// by ref so the caller sees the merged result.
	/// </summary>
	public StateInstance StartState( Entity forEntity, AIState prevState, StateInstance prevInst, ref StateData data ) {
		if( _onStart != null ) {
			try {
				AIAction.ActionData ad = new AIAction.ActionData(forEntity, data, controller);
				AIAction.ActionResult ar = _onStart.Execute(ad);
				if( ar != null ) {
					if( ar.stop ) {
						return null;
					}
					data = StateData.FinalCombine(data, ar.stateData);
				}
			} catch (Exception e) {
				Debug.LogError("Error in " + name + ".onStart: " + e.Message + "\n" + e.StackTrace);
			}
		}
		
		AIStateCanceller.CancellerInstance cancInst = null;
		if( _canceller != null ) {
			// The previous instance's canceller is carried over only when it came from this same
			// canceller component and _resetCanceller is false. Otherwise a new one is enabled
			// with the merged data, and that call may return null.
			bool hadCanc = prevInst != null && prevInst.canceller != null && prevInst.canceller.BaseCanceller == _canceller;
			bool reset = hadCanc && !_resetCanceller;
			if( reset ) {
				cancInst = prevInst.canceller;
				cancInst.StateChanged(this);
			} else {
				cancInst = _canceller.Enable(forEntity, this, data);
			}
		}

		StateInstance inst = DoStartState(forEntity, prevState, data);
		// The canceller is attached after the subclass has built the instance.
		inst.canceller = cancInst;
		return inst;
	}
}
