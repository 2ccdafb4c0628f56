/*
 * Turns a frame number into a progress value t from 0 to 1 across _start to _end, and passes it to
 * DoUpdate. _curve reshapes t when it has more than one key. With _repeat, frames past _end wrap
 * back into the range.
 */
using UnityEngine;

abstract public class CutsceneKeyInterpolBase : CutsceneKeyEventBase {
    [SerializeField]
    int _start;
    [SerializeField]
    int _end;
    [SerializeField]
    AnimationCurve _curve = null;
    [SerializeField]
    bool _repeat;

    abstract protected void DoUpdate(float t);

    override public void UpdateFrame(int frame) {
        if(frame >= _start) {
            if(frame < _end || _repeat) {
                var _duration = _end - _start;
                if(frame > _end) {
                    // For example, with _start 10, _end 30 and frame 45, the frame becomes 10 + 35
                    // % 20 = 25, so t = 0.75. Frame exactly _end is not wrapped and gives t = 1.
                    frame = _start + (frame - _start) % _duration;
                }
                float t = ((float)(frame - _start)) / _duration;
                if(_curve != null && _curve.length > 1) {
                    t = _curve.Evaluate(t);
                }
                DoUpdate(t);
            }
        }
    }
}
