/*
 * A state that picks a jump direction from its target mode and turns toward it for a startup time.
 * It then performs the named action with that direction and waits a recovery time after the action
 * reports it stopped. Random mode jumps from the entity's own position, while the other modes need
 * a target entity in the start data. The jump vector is clamped between a minimum and maximum
 * length.
 */
using System;
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/States/Jump")]
public class JumpState : AIState
{
	enum JumpMode
	{
		Random,
		Ittle,
		AwayFromIttle,
		KeepDistance,
	}

	[SerializeField]
	private JumpMode _target;

	[SerializeField]
	private float _minimumDeviation;

	[SerializeField]
	private float _maximumDeviation;

	[SerializeField]
	private float _preferredDistance;

	[SerializeField]
	private string _actionName = "jump";

	[SerializeField]
	private float _beforeTime = 0.5f;

	[SerializeField]
	private float _afterTime = 0.5f;

	[SerializeField]
	private float _minimumDistance = 1f;

	[SerializeField]
	private float _maximumDistance = 2f;

	[SerializeField]
	private float _turnSpeed = 1080;

	class State : StateInstance
	{
		float startup;
		float recovery;

		EntityAction.ActionData data = new EntityAction.ActionData();

		float turnSpeed;

		bool actionStopped;

		bool actionStarted;

		string actionName;

		public State(Entity entity, JumpState state, Entity ittle)
			: base(entity, state)
		{
			if ( ittle == null && state._target != JumpMode.Random )
			{
				Debug.LogWarning("Jump state expected a target but didn't get one");
				// Returning early leaves the action name unset, so the first update ends the
				// state.
				return;
			}

			actionName = state._actionName;

			startup = state._beforeTime;
			recovery = state._afterTime;

			turnSpeed = state._turnSpeed;

			Vector3 myPos = entity.WorldPosition;
			Vector3 targetPos;

			switch ( state._target )
			{
			case JumpMode.Random:
			default:
				// Random mode offsets twice: first by the jump distance range, then by the
				// deviation range.
				targetPos = deviate(deviate(myPos, state._minimumDistance, state._maximumDistance), state._minimumDeviation, state._maximumDeviation);
				break;

			case JumpMode.Ittle:
				targetPos = deviate(ittle.WorldPosition, state._minimumDeviation, state._maximumDeviation);
				break;

			case JumpMode.AwayFromIttle:
				// Mirrors the target through the entity. With the entity at (0,0,0) and the target
				// at (2,0,0), it aims at (-2,0,0) before deviation.
				targetPos = deviate(myPos + (myPos - ittle.WorldPosition), state._minimumDeviation, state._maximumDeviation);
				break;

			case JumpMode.KeepDistance:
				Vector3 relativeDir = myPos - ittle.WorldPosition;
				relativeDir = relativeDir.normalized * state._preferredDistance;
				targetPos = ittle.WorldPosition + relativeDir;
				break;
			}

			Vector3 relative = targetPos - myPos;
			// Clamps the jump length. With the defaults of 1 and 2, a 3-unit vector shrinks to 2
			// and a 0.5-unit one grows to 1. A zero vector stays zero because normalizing it gives
			// zero.
			if ( relative.magnitude > state._maximumDistance )
			{
				relative = relative.normalized * state._maximumDistance;
			}
			else if ( relative.magnitude < state._minimumDistance )
			{
				relative = relative.normalized * state._minimumDistance;
			}

			data.dir = relative;
			data.onStopped = OnActionStopped;
		}

		private Vector3 deviate(Vector3 origin, float min, float max)
		{
			// Builds a random horizontal offset: a point in the unit sphere, flattened onto the
			// ground plane and scaled by a random factor between min and max.
			Vector3 dev = UnityEngine.Random.insideUnitSphere;
			dev.y = 0f;
			dev *= UnityEngine.Random.Range(min, max);
			return origin + dev;
		}

		private void OnActionStopped(bool cancel)
		{
			actionStopped = true;
		}

		public override void Stop(AIState next, bool cancel)
		{
		}

		protected override bool DoUpdate()
		{
			if ( string.IsNullOrEmpty(actionName) )
			{
				return false;
			}

			if ( !actionStarted )
			{
				startup -= Time.deltaTime;
				entity.TurnTo(data.dir, turnSpeed);
				if ( startup <= 0 )
				{
					actionStarted = true;
					// Whatever DoAction returns decides whether the state goes on, so a failed
					// action ends it.
					return entity.DoAction(actionName, data);
				}
			}
			else if ( actionStopped )
			{
				if ( recovery > 0 )
				{
					recovery -= Time.deltaTime;
				}
				else
				{
					return false;
				}
			}

			return true;
		}
	}

	protected override StateInstance DoStartState(Entity entity, AIState prev, StateData data)
	{
		return new State(entity, this, data.Target);
	}
}
