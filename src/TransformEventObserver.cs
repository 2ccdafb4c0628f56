/*
 * Tweens this object's local position, scale and Euler rotation between the pose captured in Awake
 * and an end pose that is offset by _offset, multiplied by _scale and rotated by _rotate.
 * Activation tweens in or out, a slow fire tweens in, a fast fire snaps to the end and a reset
 * snaps to the start. The component is enabled only while a tween runs.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Transform observer")]
public class TransformEventObserver : RoomEventObserver, IBaseUpdateable, IUpdatable
{
    [SerializeField]
    Vector3 _offset = Vector3.zero;
    [SerializeField]
    Vector3 _scale = Vector3.one;
    [SerializeField]
    Vector3 _rotate = Vector3.one;
    [SerializeField]
    float _time = 1;
    [SerializeField]
    AnimationCurve _curve;

    Vector3 startPos, endPos, startScale, endScale, startRot, endRot;

    float timer;

    bool tweenOut;

    void IUpdatable.UpdateObject()
    {
        timer -= Time.deltaTime;

        // The timer counts down, so t runs from 1 to 0, and tweening in uses 1 - t. With _time 2
        // and 0.5 s left, t is 0.25 and a tween in sits at 0.75.
        float t = Mathf.Clamp(timer / _time, 0, 1);

        if (tweenOut)
            UpdateTime(t);
        else UpdateTime(1 - t);

        if (timer <= 0)
            enabled = false;
    }

    protected override void Awake()
    {
        base.Awake();

        startPos = transform.localPosition;
        endPos = startPos + _offset;

        startScale = transform.localScale;
        endScale = startScale;

        endScale.x *= _scale.x;
        endScale.y *= _scale.y;
        endScale.z *= _scale.z;

        startRot = transform.localEulerAngles;
        endRot = startRot + _rotate;

        // Starts idle at the start pose, with updates off until a tween begins.
        timer = 0;

        enabled = tweenOut = false;
    }

    protected override void OnActivate(bool activate)
    {
        StartTween(activate);
    }

    protected override void OnFire(bool fast)
    {
        if (fast)
        {
            UpdateTime(1);
            enabled = false;
        }
        else StartTween(true);
    }

    protected override void OnReset()
    {
        UpdateTime(0);
    }

    void StartTween(bool doIn)
    {
        tweenOut = !doIn;

        timer = _time;

        // A zero or negative duration would divide by zero in the update, so the tween snaps
        // straight to its final value instead.
        if (_time <= 0)
        {
            UpdateTime(doIn ? 1 : 0);
            enabled = false;
        }
        else enabled = true;
    }

    void UpdateTime(float t)
    {
        // An empty curve leaves t linear; otherwise t is remapped through the curve.
        if (_curve != null && _curve.length > 0)
            t = _curve.Evaluate(t);

        transform.localPosition = Vector3.Lerp(startPos, endPos, t);
        transform.localScale = Vector3.Lerp(startScale, endScale, t);
        transform.localEulerAngles = Vector3.Lerp(startRot, endRot, t);
    }
}
