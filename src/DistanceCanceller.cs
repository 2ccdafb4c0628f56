/*
 * Cancels a state based on the distance between the entity and either the target from the state
 * data or the point where the canceller was enabled. The limits are squared once when enabled, so
 * each update compares squared magnitudes without a square root.
 */
using UnityEngine;

/// <summary>
/// Cancels when the entity is too close or too far from the target, or a
/// starting point
/// 
/// </summary>
[AddComponentMenu("Ittle 2/NPC/Cancellers/Distance canceller")]
public class DistanceCanceller : AIStateCanceller {
	public enum TargetMode {
		/// <summary>
		/// Distance check is against target
		/// </summary>
		Target,
		
		/// <summary>
		/// Distance check is against position where the state was started
		/// </summary>
		StartPoint,
	}
	
	public enum DistMode {
		CloserThan,
		FartherThan,
		InRange,
		OutRange,
	}
	
	private class Canceller : CancellerInstance {
		public Canceller(DistanceCanceller cancel, Entity entity, AIState.StateData data) : base(cancel, entity) {
			targetMode = cancel._targetMode;
			distMode = cancel._distMode;
			if( targetMode == TargetMode.StartPoint ) {
				point = entity.WorldPosition;
			} else {
				target = data.Target;
			}

			// Example: _distance 2 gives 4, and an entity 1.5 units away has squared distance
			// 2.25, so CloserThan cancels.
			distSquared = cancel._distance * cancel._distance;
			dist2Squared = cancel._distance2 * cancel._distance2;
		}
		
		private Vector3 Target {
			get {
				if( targetMode == TargetMode.StartPoint ) {
					return point;
				} else {
					// Read on each update, so a moving target is followed.
					return target.WorldPosition;
				}
			}
		}

		public override bool Update () {
			Vector3 diff = Target - entity.WorldPosition;
			float sd = diff.sqrMagnitude;
			if( distMode == DistMode.CloserThan ) {
				return sd < distSquared;
			} else if( distMode == DistMode.InRange ) {
				// InRange and OutRange treat _distance as the lower bound and _distance2 as the
				// upper bound, both strict.
				return sd > distSquared && sd < dist2Squared;
			} else if( distMode == DistMode.OutRange ) {
				return sd < distSquared || sd > dist2Squared;
			} else {
				// FartherThan is handled by this final branch.
				return sd > distSquared;
			}
		}

		private TargetMode targetMode;
		private DistMode distMode;
		private float distSquared;
		private float dist2Squared;
		private Entity target;
		private Vector3 point;
	}
	
	[SerializeField]
	private TargetMode _targetMode;
	[SerializeField]
	private DistMode _distMode;
	[SerializeField]
	private float _distance = 1;
	[SerializeField]
	private float _distance2 = 1;
	
	protected override CancellerInstance DoEnable(Entity forEntity, AIState state, AIState.StateData stateData) {
		if( _targetMode == TargetMode.Target ) {
			// In Target mode with no target, no instance is made and the state runs without this
			// canceller.
			if( stateData == null || stateData.Target == null ) {
				Debug.LogWarning(this + " expected target but state data contained none");
				return null;
			}
		}
		return new Canceller(this, forEntity, stateData);
	}
}
