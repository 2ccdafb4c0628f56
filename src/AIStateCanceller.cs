using UnityEngine;

/// <summary>
/// AI state canceller base class.
/// Cancellers cause AIStates to cancel on some event, invoking an alternative state
/// </summary>
public abstract class AIStateCanceller : MonoBehaviour {
	/// <summary>
	/// Per-entity runtime part made by Enable. The default result is the component's _result,
	/// captured at creation.
	/// </summary>
	public abstract class CancellerInstance {
		protected Entity entity;

		/// <summary>
		/// Gets the AIStateCanceller behind this instance, which is the prefab
		/// state canceller for "real" instances
		/// </summary>
		/// <value>The base canceller.</value>
		public AIStateCanceller BaseCanceller {
			get {
				return baseCanceller;
			}
		}

		public CancellerInstance( AIStateCanceller maker, Entity entity ) {
			this.baseCanceller = maker;
			this.defaultResult = maker._result;
			this.entity = entity;
		}

		/// <summary>
		/// Called when an instance is kept across a state change instead of being enabled fresh.
		/// The default ignores it.
		/// </summary>
		public virtual void StateChanged( AIState state ) {

		}

		/// <summary>
		/// Polled on every state update. True means cancel, after which the state reads GetResult
		/// and GetResultData and drops this instance.
		/// </summary>
		public abstract bool Update();

		public virtual AIComponent GetResult() {
			return defaultResult;
		}

		public virtual AIState.StateData GetResultData() {
			return null;
		}

		/// <summary>
		/// Called when the state drops this instance, after a cancel or when the state ends without
		/// one. Releases what the instance listens to; the default has nothing to release.
		/// </summary>
		public virtual void Stop() {

		}

		private AIStateCanceller baseCanceller;
		private AIComponent defaultResult;
	}
	
	[SerializeField]
	private string _name;
	[SerializeField]
	private AIComponent _result;
	
	/// <summary>
	/// May return null, meaning this state run has no canceller.
	/// </summary>
	protected abstract CancellerInstance DoEnable(Entity forEntity, AIState state, AIState.StateData stateData);
	
	/// <summary>
	/// Gets the name of the state canceller (the canceller prefab, not an instance)
	/// </summary>
	/// <value>The name.</value>
	public string Name {
		get {
			return _name;
		}
	}
	
	/// <param name="forEntity">For entity.</param>
	/// <param name="state">the state being canceled</param>
	/// <param name="stateData">data from the state instance invoking the canceller</param>
	public CancellerInstance Enable( Entity forEntity, AIState state, AIState.StateData stateData ) {
		return DoEnable(forEntity, state, stateData);
	}
}
