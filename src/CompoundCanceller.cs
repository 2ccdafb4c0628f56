/*
 * Groups several cancellers into one instance. Enabling it enables each child and keeps the
 * instances that are not null, and each update polls them in list order. The first child that
 * reports a cancel becomes the selected one, and its result and data are returned for the whole
 * compound.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Allows for multiple AIStateCancellers on a single state. This canceller
/// doesn't do anything on its own, its checks are all done by its children.
/// The first child canceller to succeed makes the whole canceller succeed
/// </summary>
[AddComponentMenu("Ittle 2/NPC/Cancellers/Compound canceller")]
public class CompoundCanceller : AIStateCanceller {
	private class Canceller : CancellerInstance {
		public Canceller( CompoundCanceller cancel, Entity entity, List<CancellerInstance> instances ) : base( cancel, entity) {
			this.instances = instances;
			// The list is not changed after construction, so its count is cached.
			this.count = instances.Count;
		}

		public override AIState.StateData GetResultData ()
		{
			// Valid only after Update has returned true, since selected is set there.
			return selected.GetResultData();
		}

		public override AIComponent GetResult ()
		{
			return selected.GetResult();
		}

		public override void StateChanged (AIState state)
		{
			for( int i = 0; i < count; i++ ) {
				instances[i].StateChanged(state);
			}
		}

		public override void Stop ()
		{
			for( int i = 0; i < count; i++ ) {
				instances[i].Stop();
			}
		}

		public override bool Update ()
		{
			for( int i = 0; i < count; i++ ) {
				if( instances[i].Update() ) {
					selected = instances[i];
					return true;
				}
			}
			return false;
		}
		
		private List<CancellerInstance> instances;
		private int count;
		private CancellerInstance selected;
	}
	
	[SerializeField]
	private List<AIStateCanceller> _cancellers = new List<AIStateCanceller>();
	[SerializeField]
	private bool _addChildren = true;
	
	public AIStateCanceller[] GetChildren() {
		// GetComponentsInChildren also returns components on this object, including this one, so
		// it is removed.
		List<AIStateCanceller> cs = new List<AIStateCanceller>(GetComponentsInChildren<AIStateCanceller>());
		cs.Remove(this);
		return cs.ToArray();
	}
	
	void Awake() {
		if( _addChildren ) {
			_cancellers.AddRange(GetChildren());
			_cancellers.Remove(this);
		}
	}

	protected override CancellerInstance DoEnable (Entity forEntity, AIState state, AIState.StateData stateData) {
		List<CancellerInstance> insts = new List<CancellerInstance>(_cancellers.Count);
		for( int i = 0; i < _cancellers.Count; i++ ) {
			CancellerInstance inst = _cancellers[i].Enable(forEntity, state, stateData);
			if( inst != null ) {
				insts.Add(inst);
			}
		}
		
		// If no child yields an instance, null is returned and the state runs without a canceller.
		if( insts.Count > 0 ) {
			return new Canceller(this, forEntity, insts);
		}
		
		return null;
	}
}
