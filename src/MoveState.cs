/*
 * A movement state that sets a direction each update from its mode: a fixed random heading, one of
 * four axes, forward, backward, a wandering drift, or straight toward a named scene object. It
 * ends when a random budget of time or distance is used up, or when the entity stays nearly still
 * for too long. In target mode the budget acts as an arrival distance instead. Any mover pushed at
 * start is popped on stop.
 */
using System;
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/States/Move")]
public class MoveState : AIState
{
	enum MoveMode
	{
		Random,
		RandomFour,
		RandomFourAligned,
		Forward,
		Backward,
		Wander,
		Target,
	}

	enum MoveType
	{
		Time,
		Distance,
	}

	[SerializeField]
	private MoveType _moveType;

	[SerializeField]
	private Range _value;

	[SerializeField]
	private MoveMode _mode;

	[SerializeField]
	private string _targetName;

	[SerializeField]
	private string _mover;

	[SerializeField]
	private float _wanderOff = 1;

	[SerializeField]
	private float _wanderSize = 1;

	[SerializeField]
	private float _wanderTime = 0.1f;

	[SerializeField]
	private bool _endOnObstacle = true;

	class State : StateInstance
	{
		float timer;

		Vector3 moveDir;
		Vector3 targetMoveDir;
		MoveType moveType;

		Vector3 lastPos;

		float wanderTimer;
		float wanderTime;
		float wanderOff;
		float wanderSize;
		bool wander;
		bool endOnObstacle;

		Transform target;

		Moveable mover;

		/// <summary>
		/// Grace period, in seconds, of standing still before the move counts as blocked.
		/// </summary>
		float obstacleTimer = 0.2f;

		public State(Entity entity, MoveState state)
			: base(entity, state)
		{
			timer = state._value.randomValue;
			moveDir = GetMoveDir(entity, state._mode);
			moveType = state._moveType;

			endOnObstacle = state._endOnObstacle;

			lastPos = entity.WorldPosition;

			wander = (state._mode == MoveMode.Wander);
			wanderTime = wanderTimer = state._wanderTime;
			wanderOff = state._wanderOff;
			wanderSize = state._wanderSize;

			if ( !string.IsNullOrEmpty(state._mover) )
			{
				mover = entity.PushMover(state._mover);
			}

			if ( state._mode == MoveMode.Target )
			{
				GameObject targ = GameObject.Find(state._targetName);
				if ( targ != null )
				{
					target = targ.transform;
				}
			}
		}

		public override void Stop(AIState next, bool cancel)
		{
			entity.StopMoving();
			entity.PopMover(mover);
		}

		protected override bool DoUpdate()
		{
			Vector3 pos = entity.WorldPosition;
			Vector3 delta = pos - lastPos;
			// Speed is measured from the actual change in position rather than the requested
			// direction, so it shows when the entity is blocked.
			Vector3 realVelocity = delta / Time.deltaTime;

			lastPos = pos;

			float targDist = 0;

			if ( wander )
			{
				wanderTimer -= Time.deltaTime;
				if ( wanderTimer <= 0 )
				{
					wanderTimer = wanderTime;

					Vector3 change = UnityEngine.Random.onUnitSphere;
					change.y = 0;
					change = change.normalized * wanderSize;

					// The new heading leans toward the current direction. With wanderOff 1 and
					// wanderSize 1, the current direction counts double against a random unit
					// offset before normalizing.
					targetMoveDir = (moveDir + moveDir * wanderOff + change).normalized;
				}

				// Turns gradually, at up to 2 units of vector change per second, instead of
				// snapping to the new heading.
				moveDir = Vector3.MoveTowards(moveDir, targetMoveDir, 2 * Time.deltaTime).normalized;
			}
			else if ( target != null )
			{
				Vector3 dirToTarg = target.position - pos;
				dirToTarg.y = 0;

				targDist = dirToTarg.magnitude;
				// The tiny epsilon avoids dividing by zero when the entity is already on the
				// target.
				moveDir = dirToTarg / (targDist + 1e-07f);
			}

			entity.SetMoveDirection(moveDir, true);

			if ( target != null )
			{
				// In target mode the random value is a stopping distance, and no time or distance
				// budget is spent.
				if ( targDist < timer )
				{
					return false;
				}
			}
			else if ( moveType == MoveType.Time )
			{
				timer -= Time.deltaTime;
			}
			else if ( moveType == MoveType.Distance )
			{
				// Distance mode spends the budget by how far the entity actually moved this frame.
				timer -= delta.magnitude;
			}

			if ( endOnObstacle )
			{
				// Moving slower than 0.1 units per second (0.01 squared) counts as still. After
				// 0.2 seconds of that, the budget is zeroed and the state ends.
				if ( realVelocity.sqrMagnitude < 0.01f )
				{
					// Not moving
					obstacleTimer -= Time.deltaTime;
				}
				else
				{
					obstacleTimer = 0.2f;
				}
				if ( obstacleTimer < 0 )
				{
					timer = 0;
				}
			}

			return (timer > 0);
		}
	}

	private static Vector3 GetMoveDir(Entity entity, MoveMode mode)
	{
		switch ( mode )
		{
		case MoveMode.Random:
			{
				Vector3 randSphere = UnityEngine.Random.onUnitSphere;
				randSphere.y = 0;
				return randSphere.normalized;
			}
		case MoveMode.RandomFour:
			return GetRandomFour(Vector3.forward);
		case MoveMode.RandomFourAligned:
			return GetRandomFour(entity.ForwardVector);
		case MoveMode.Forward:
			return entity.ForwardVector;
		case MoveMode.Backward:
			return -entity.ForwardVector;
		default:
			return entity.ForwardVector;
		}
	}

	private static Vector3 GetRandomFour(Vector3 forward)
	{
		// right is perpendicular to forward on the ground plane, and each of the four directions
		// has a one in four chance.
		Vector3 right = Vector3.Cross(forward, Vector3.up).normalized;
		if ( UnityEngine.Random.value < 0.5f )
		{
			if ( UnityEngine.Random.value < 0.5f )
			{
				return forward;
			}
			else
			{
				return -forward;
			}
		}
		else
		{
			if ( UnityEngine.Random.value < 0.5f )
			{
				return right;
			}
			else
			{
				return -right;
			}
		}
	}

	protected override StateInstance DoStartState(Entity entity, AIState prev, StateData data)
	{
		return new State(entity, this);
	}
}
