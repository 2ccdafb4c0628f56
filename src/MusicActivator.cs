/*
 * On enable, switches a music layer to the configured song unless that song is already its current
 * one. With _playEveryEnable off, only the first enable does this.
 */
using UnityEngine;

public class MusicActivator : MonoBehaviour {
    [SerializeField] private bool _playEveryEnable = true;
    [SerializeField] private MusicSong _song;
    [SerializeField] private MusicLayer _layer;
    [SerializeField] private float _fadeTime;

    private void OnEnable() {
        if(!didPlay || _playEveryEnable) {
            float fadeTime = _fadeTime;
            // A negative fade time means the default fade is used.
            if(fadeTime < 0) fadeTime = ChangeMusicArea.DefaultFade;
            if(MusicSelector.Instance.CurrentSong(_layer) != _song) {
                MusicSelector.Instance.PlaySong(_layer, _song, fadeTime);
            }
        }
        didPlay = true;
    }

    private bool didPlay = false;
}
