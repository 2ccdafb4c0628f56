/*
 * A patrol state that follows a patrol path. The path is chosen by an id from an entity state
 * variable, or else by a fallback name. It starts from the waypoint closest to the entity and
 * steers toward each point until the path reports its end.
 */
using System;
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/States/Patrol")]
public class PatrolState : AIState
{
	[SerializeField]
	private string _pathVarIdName;

	[SerializeField]
	private string _fallbackPathName;

	[SerializeField]
	private string _mover;

	class State : StateInstance
	{
		PatrolPath currentPath;
		PatrolPath.WayPoint currentPoint;

		Moveable mover;

		public State(PatrolState state, Entity ent)
			: base(ent, state)
		{
			if ( !string.IsNullOrEmpty(state._pathVarIdName) )
			{
				int id = ent.GetStateVariable(state._pathVarIdName);
				currentPath = PatrolPath.GetPathById(id);

				if ( currentPath == null )
				{
					currentPath = PatrolPath.GetPathByName(state._fallbackPathName);
				}
			}
			else
			{
				currentPath = PatrolPath.GetPathByName(state._fallbackPathName);
			}

			if ( currentPath != null )
			{
				currentPoint = currentPath.GetClosestPoint(ent.WorldPosition);

				// The mover is pushed only when a path was found.
				if ( !string.IsNullOrEmpty(state._mover) )
				{
					mover = ent.PushMover(state._mover);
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
			if ( currentPath != null )
			{
				Vector3 dir = currentPoint.pos - entity.WorldPosition;
				dir.y = 0;
				// Movement is flattened onto the ground plane before normalizing.
				dir.Normalize();

				entity.SetMoveDirection(dir, true);

				currentPoint = currentPath.GetNextPoint(currentPoint, entity.WorldPosition);
				if ( currentPoint.isAtEnd )
				{
					return false;
				}
			}

			// Without a path the state never ends by itself.
			return true;
		}
	}
	
	protected override StateInstance DoStartState(Entity entity, AIState prev, StateData data)
	{
		return new State(this, entity);
	}
}
