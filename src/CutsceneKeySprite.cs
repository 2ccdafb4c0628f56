/*
 * Converts an interpolation value into a sprite frame index between _minFrame and _maxFrame and
 * shows it on the CutsceneSprite, which comes from this object if none is assigned.
 */
using UnityEngine;

public class CutsceneKeySprite : CutsceneKeyInterpolBase
{
    [SerializeField]
    CutsceneSprite _sprite = null;
    [SerializeField]
    int _minFrame = 0;
    [SerializeField]
    int _maxFrame = 0;

    void Awake()
    {
        if(_sprite == null)
        {
            _sprite = GetComponent<CutsceneSprite>();
        }
    }

    protected override void DoUpdate (float t)
    {
        // Floor rounds down: with min 2 and max 6, t=0.5 gives 4 and t=0.99 gives 5, so frame 6 is
        // reached only at t=1.
        int frame = Mathf.FloorToInt(_minFrame + (_maxFrame - _minFrame) * t);
        _sprite.SetFrame(frame);
    }
}
