/*
 * Fans each frame number out to every assigned child key in array order; a null array or a null
 * entry is skipped.
 */
using UnityEngine;

public class CutsceneKeyDelegate : CutsceneKeyEventBase
{
    [SerializeField]
    CutsceneKeyEventBase[] _targets = null;

    public override void UpdateFrame(int frame)
    {
        if(_targets != null)
        {
            for(int i = 0; i < _targets.Length; i++)
            {
                CutsceneKeyEventBase target = _targets[i];
                if(target != null)
                {
                    target.UpdateFrame(frame);
                }
            }
        }
    }
}
