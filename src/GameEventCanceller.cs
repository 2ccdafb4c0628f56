using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/Cancellers/Game event canceller")]
/// <summary>
/// Cancels the state when it receives a given event from the GenericGameEvents
/// instance (GenericGameEvents.Instance)
/// </summary>
public class GameEventCanceller : AIStateCanceller {
	private class Canceller : CancellerInstance {
		/// <summary>
		/// The listener is registered at enable and stopped after the first event or when the state
		/// drops this instance.
		/// </summary>
		public Canceller(GameEventCanceller state, Entity entity, AIState.StateData data) : base(state, entity) {
			eventName = state._event;
			tag = GenericGameEvents.Instance.AddListener(eventName, GotEvent);
		}
		
		/// <summary>
		/// The event payload is ignored. The next Update reports the cancel.
		/// </summary>
		private void GotEvent( object data ) {
			wasCancelled = true;
			Stop();
		}

		public override bool Update() {
			return wasCancelled;
		}

		public override void Stop() {
			if( tag != null ) {
				tag.Stop();
			}
			tag = null;
		}
		
		private string eventName;
		private bool wasCancelled;
		private GenericGameEvents.Tag tag;
	}
	
	[SerializeField]
	private string _event;

	protected override CancellerInstance DoEnable(Entity forEntity, AIState state, AIState.StateData stateData) {
		return new Canceller(this, forEntity, stateData);
	}
}
