using UnityEngine;

/// <summary>
/// AI state that makes the entity move in a spiral motion
/// </summary>
[AddComponentMenu("Ittle 2/NPC/States/Spiral chase state")]
public class SpiralChaseState : AIState
{
    /// <summary>
    /// Determines the size of the spiral evolution over time.
    /// At 1.0, the entity will spiral out at a 45 degree angle.
    /// At 0.0, the entity will head in a straight path.
    /// </summary>
    [SerializeField] float _radiusFactor;
    [SerializeField] string _mover;
    /// <summary>
    /// Determines how the cross product is taken; making this lower will cause the spiral to reverse when crossing the target,
    /// while at 1, the spiral will reverse when the Y is aligned with the target.
    /// </summary>
    [SerializeField] Vector3 _up = Vector3.up;
    /// <summary>
    /// Whether or not to end the state when the entity becomes obstructed
    /// </summary>
    [SerializeField] bool _endOnObstacle = true;

    protected override StateInstance DoStartState(Entity entity, AIState prev, StateData data)
    {
        return new State(entity, this, data.Target);
    }

    class State : StateInstance
    {
        Entity target;
        Moveable mover;
        float slope;
        Vector3 up;
        Vector3 lastPos;
        /// <summary>
        /// About 0.2 seconds of near standstill counts as being blocked.
        /// </summary>
        float obstacleTimer = 0.2f;
        bool endOnObstacle;

        public State(Entity entity, SpiralChaseState state, Entity target) : base(entity, state)
        {
            this.target = target;

            if (!string.IsNullOrEmpty(state._mover))
            {
                mover = entity.PushMover(state._mover);
            }

            slope = state._radiusFactor;
            up = state._up;
            endOnObstacle = state._endOnObstacle;
        }

        public override void Stop(AIState next, bool cancel)
        {
            entity.StopMoving();
            // Undoes both the movement and the mover pushed in the constructor.
            entity.PopMover(mover);
        }

        protected override bool DoUpdate()
        {
            // A target that is inactive in the hierarchy ends the chase as if it were gone.
            if(target == null || target.gameObject.activeInHierarchy == false)
            {
                return false;
            }

            Vector3 targetPos = target.WorldPosition;
            Vector3 myPos = entity.WorldPosition;
            Vector3 dir = (targetPos - myPos).normalized;

            // The cross product with up gives a sideways, circling heading. Adding dir * slope
            // bends it toward the target. With slope 1, circle and dir weigh the same, so the move
            // is 45 degrees between circling and heading straight in. With slope 0 it only
            // circles.
            Vector3 circle = Vector3.Cross(dir, up).normalized;
            Vector3 newDir = (circle + dir * slope).normalized;
            this.entity.SetMoveDirection(newDir, true);

            if (endOnObstacle)
            {
                Vector3 pos = entity.WorldPosition;
                Vector3 disp = pos - lastPos;
                Vector3 vel = disp / Time.deltaTime;

                lastPos = pos;

                // A squared speed under 0.01 means moving slower than 0.1 units per second.
                if (vel.sqrMagnitude < 0.01f)
                {
                    obstacleTimer -= Time.deltaTime;
                }
                else
                {
                    // Any real movement resets the timer, so only unbroken stillness ends the
                    // state.
                    obstacleTimer = 0.2f;
                }

                if (obstacleTimer < 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
