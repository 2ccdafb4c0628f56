/*
 * Runs a cutscene from the animator's playback position. Awake builds name-keyed lookups of every
 * CutsceneSprite, AudioSource and CutsceneEvent that FindObjectsOfType returns, and hooks the skip
 * buttons. Each Update turns the normalized time of animator layer 0 into a frame number and
 * dispatches every frame not yet handled to the key-event groups and then to the subclass hook
 * doFrame. Subclasses drive sounds, sprites and events by name through the protected helpers.
 * Ending, whether from the skip input or a subclass, fires the optional end event and disables the
 * component so no further frames are dispatched.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class CutsceneBase : MonoBehaviour {
    [SerializeField]
    Animator animator;
    [SerializeField]
    int numFrames = 300;
    [SerializeField]
    string _endEvent;
    [SerializeField]
    MappedInput _input;
    [SerializeField]
    InputButton[] _skipButtons;

    [SerializeField]
    CutsceneKeyEventBase[] _baseGroups;

    Dictionary<string, CutsceneSprite> sprites;
    Dictionary<string, AudioSource> sounds;
    Dictionary<string, CutsceneEvent> events;
    MappedInput.ButtonEventListener skipListener;

    void Awake() {
        sprites = new Dictionary<string, CutsceneSprite>();
        foreach(var spr in FindObjectsOfType<CutsceneSprite>()) {
            // With duplicate names, the first object found is kept and the others can't be reached
            // by name.
            if(sprites.ContainsKey(spr.name)) {
                Debug.LogWarning("Every sprite needs to have a unique name! " + spr.name);
            } else {
                sprites.Add(spr.name, spr);
            }
        }

        sounds = new Dictionary<string, AudioSource>();
        foreach(var audio in FindObjectsOfType<AudioSource>()) {
            if(sounds.ContainsKey(audio.name)) {
                Debug.LogWarning("Every sound needs to have a unique name! " + audio.name);
            } else {
                sounds.Add(audio.name, audio);
            }
        }

        events = new Dictionary<string, CutsceneEvent>();
        foreach(var evt in FindObjectsOfType<CutsceneEvent>()) {
            if(events.ContainsKey(evt.name)) {
                Debug.LogWarning("Every event needs to have a unique name! " + evt.name);
            } else {
                events.Add(evt.name, evt);
            }
        }

        if(_input != null && _skipButtons != null) {
            skipListener = _input.RegisterButtonDown(_skipButtons, ClickedSkip);
        }
    }

    void OnDestroy() {
        if(skipListener != null) {
            skipListener.Stop();
        }
    }

    void ClickedSkip(InputButton btn) {
        endCutscene();
    }

    /// <summary>
    /// Starts at -1 so frame 0 is dispatched on the first Update.
    /// </summary>
    int prevFrame = -1;

    void Update() {
        var f = animator.GetCurrentAnimatorStateInfo(0);
        // For example, with numFrames 300 and normalizedTime 0.5 the frame is 150. If prevFrame
        // was 147, frames 148, 149 and 150 are all sent, so keyed frames aren't skipped when the
        // frame rate is low; frames never go backward.
        var frame = (int)(f.normalizedTime * numFrames);
        if(frame > prevFrame) {
            for(int i = prevFrame + 1; i <= frame; i++) {
                SetFrame(i);
            }
            prevFrame = frame;
        }
    }

    public void SetFrame(int frame) {
        if(_baseGroups != null) {
            for(int i = 0; i < _baseGroups.Length; i++) {
                var evt = _baseGroups[i];
                // An exception in one group is logged with that group as context and does not stop
                // the remaining groups or doFrame.
                try {
                    if(evt != null) {
                        evt.UpdateFrame(frame);
                    }
                } catch(Exception e) {
                    Debug.LogException(e, evt);
                }
            }
        }
        doFrame(frame);
    }

    virtual protected void doFrame(int f) {
    }

    protected void playSound(string name, float volume = 1, bool isMusic = false) {
        AudioSource audio;
        if(sounds.TryGetValue(name, out audio)) {
            // The given volume is multiplied by the global music or sound volume, depending on
            // isMusic.
            audio.volume = volume * (isMusic ? MusicPlayer.Instance.MusicVolume : SoundPlayer.Instance.SoundVolume);
            audio.Play();
        } else {
            Debug.LogWarning("Can't find audio source with name: " + name);
        }
    }

    protected void stopSound(string name) {
        AudioSource audio;
        if(sounds.TryGetValue(name, out audio)) {
            audio.Stop();
        } else {
            Debug.LogWarning("Can't find audio source with name: " + name);
        }
    }

    protected void setFrame(string name, int frame) {
        CutsceneSprite sprite;
        if(sprites.TryGetValue(name, out sprite)) {
            sprite.SetFrame(frame);
        } else {
            Debug.LogWarning("Can't find sprite with name: " + name);
        }
    }

    protected void fireEvent(string name) {
        CutsceneEvent evt;
        if(events.TryGetValue(name, out evt)) {
            evt.Fire(this);
        } else {
            Debug.LogWarning("Can't find event with name: " + name);
        }
    }

    protected void endCutscene() {
        // The listener is stopped before ending, so a later press cannot end the cutscene twice.
        if(skipListener != null) {
            skipListener.Stop();
        }
        skipListener = null;
        if(!string.IsNullOrEmpty(_endEvent)) {
            fireEvent(_endEvent);
        }

        enabled = false;
    }
}
