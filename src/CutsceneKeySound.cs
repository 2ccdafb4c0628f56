/*
 * Plays _sound at this object's position, but only on a call whose frame equals _atFrame exactly.
 */
using UnityEngine;

public class CutsceneKeySound : CutsceneKeyEventBase
{
    [SerializeField]
    int _atFrame = 0;
    [SerializeField]
    SoundClip _sound;

    public override void UpdateFrame(int frame)
    {
        if(frame == _atFrame)
        {
            SoundPlayer.Instance.PlayPositionedSound(_sound, transform.position);
        }
    }
}
