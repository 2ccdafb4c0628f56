/*
 * AI state that plays a startup animation, then turns toward the target for _aim seconds while
 * playing the aim animation. It then counts down _startup, fires the named attack once, waits
 * _recovery seconds, and finishes. Each entry creates a State that copies the tuning values and
 * counts them down, which leaves the ShootState's serialized fields unchanged. DoUpdate returns
 * false once recovery ends, and also when the target is gone or the attack call fails.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/States/Shoot")]
public class ShootState : AIState
{
    [SerializeField] string _attackName;
    [SerializeField] float _turnSpeed;
    [SerializeField] string _aimAnim;
    [SerializeField] string _startupAnim;
    [SerializeField] float _aim = 0.5f;
    [SerializeField] float _startup = 0.5f;
    [SerializeField] float _recovery = 0.5f;

    protected override StateInstance DoStartState(Entity entity, AIState prev, StateData data)
    {
        return new State(entity, this, data.Target);
    }

    class State : StateInstance
    {
        Entity target;
        string attack;
        float startup;
        float recovery;
        float aim;
        float turnSpeed;
        ShootState startState;
        Vector3 direction;
        Mode mode = Mode.Startup;

        /// <summary>
        /// The modes only move forward, from Startup to Aim to Shoot. Startup covers the time
        /// before the first update as well as the post-aim countdown.
        /// </summary>
        enum Mode
        {
            Startup,
            Aim,
            Shoot,
        }

        public State(Entity entity, ShootState state, Entity target) : base(entity, state)
        {
            this.target = target;
            attack = state._attackName;
            startup = state._startup;
            recovery = state._recovery;
            aim = state._aim;
            turnSpeed = state._turnSpeed;
            startState = state;

            entity.PlayAnimation(state._startupAnim, 0);
            mode = Mode.Startup;
        }

        public override void Stop(AIState next, bool cancel)
        {
        }

        protected override bool DoUpdate()
        {
            if(target == null)
            {
                return false;
            }

            // With the defaults, aiming takes 0.5 s, the shot comes 0.5 s later, and recovery adds
            // 0.5 s, so DoUpdate returns false about 1.5 s after start.
            if(aim > 0)
            {
                aim -= Time.deltaTime;

                if(mode != Mode.Aim)
                {
                    mode = Mode.Aim;
                    entity.PlayAnimation(startState._aimAnim, 0);
                }

                // direction is only updated while aiming, so the shot uses the last aimed
                // direction. If _aim starts at zero or below, direction stays the zero vector.
                direction = target.WorldPosition - entity.WorldPosition;
                entity.TurnTo(direction, turnSpeed);
            }
            else if(mode != Mode.Shoot)
            {
                startup -= Time.deltaTime;

                // Fires on the frame the startup timer crosses zero, and the outer mode check keeps
                // it to a single attack.
                if(startup <= 0)
                {
                    mode = Mode.Shoot;

                    EntityAction.ActionData fireData = new EntityAction.ActionData();
                    fireData.dir = direction.normalized;
                    fireData.target = (target != null) ? target.RealTransform : null;

                    // A failed attack ends the state right away, with no recovery period.
                    if(!entity.Attack(attack, fireData))
                    {
                        return false;
                    }
                }
            }
            else if(recovery > 0)
            {
                recovery -= Time.deltaTime;
            }
            else
            {
                return false;
            }

            return true;
        }
    }
}
