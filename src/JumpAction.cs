/*
 * Moves the owner along a timed jump arc. DoAction stores the direction and start point, starts
 * the animation and detaches from the floor. DoUpdate advances the arc each frame until _jumpTime
 * elapses, and StopAction resets the timer and reattaches to the floor.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Entity/Actions/Jump")]
public class JumpAction : EntityAction
{
    [SerializeField]
    string _anim;
    [SerializeField]
    float _jumpTime = 0.8f;
    [SerializeField]
    AnimationCurve _movementCurve;
    [SerializeField]
    AnimationCurve _jumpCurve;

    [SerializeField]
    float _height = 3;

    Vector3 startPos;
    Vector3 lastPos;
    Vector3 jumpDir;

    Vector3 lastSupposedPosition;
    
    float timer;
    EntityAnimator.AnimatorState animState;
    Entity.FloorAttacher floorAttacher;

    protected override void DoAction(ActionData data)
    {
        jumpDir = data.dir;
        animState = owner.PlayAnimation(_anim, 0);

        owner.TurnTo(jumpDir, 0);
        startPos = owner.WorldPosition;
        lastSupposedPosition = startPos;
        floorAttacher = owner.ReleaseFromFloor(this);
    }

    protected override void StopAction(bool cancel)
    {
        timer = 0;
        if(floorAttacher != null){
            floorAttacher();
        }
    }

    protected override bool DoUpdate()
    {
        timer += Time.deltaTime;
        float prog = Mathf.Clamp01(timer / _jumpTime);

        if(animState != null){
            animState.timeValue = prog;
        }

        lastPos = owner.WorldPosition;

        var pos = Vector3.Lerp(startPos, startPos + jumpDir, _movementCurve.Evaluate(prog));

        // Vertical position comes only from the jump curve over the start height, so jumpDir's own
        // y component is ignored.
        pos.y = startPos.y + (_height * _jumpCurve.Evaluate(prog));

        // Only the change in the planned position since the last frame is added to the actual
        // position, so other displacement is not undone. For example, if the planned y goes from
        // 1.0 to 1.5, the owner rises 0.5 from wherever it is.
        var diff = pos - lastSupposedPosition;
        owner.MovePosition(lastPos + diff);

        lastSupposedPosition = pos;

        return timer < _jumpTime;
    }
}
