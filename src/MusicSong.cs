/*
 * A song asset together with runtime playback state stored on the asset itself, so every holder of
 * the same MusicSong shares it. StartSong binds an AudioSource and starts the clip with an
 * optional fade-in and start offset. FadeOut begins a timed fade. Update, called each frame by
 * TrackPlayer, applies the fade and returns false once a fade-out ends. SongPart plays the clip
 * and tracks playback time, falling back to a Stopwatch once the source stops playing.
 */
using System;
using System.Diagnostics;
using UnityEngine;

[PersistentScriptableObject]
public class MusicSong : ScriptableObject {
    private enum FadeEnum {
        NotFading,
        FadingIn,
        FadingOut
    }

    [Serializable] public class SongPart {
        [SerializeField] private AudioClip _clip;
        public AudioClip Clip {
            get { return _clip; }
        }

        private AudioSource currentSource;

        private float sampleScale = 1f;

        /// <summary>
        /// An offset of 0 starts at once and a positive offset delays the start. A negative offset
        /// seeks, in samples: -12.5 s at 44100 Hz gives timeSamples 551250.
        /// </summary>
        public void Play(AudioSource source, float timeOffset) {
            AudioClip clip = Clip;
            source.clip = clip;
            if(timeOffset == 0) {
                source.Play();
                source.timeSamples = 0;
            } else if(timeOffset > 0) {
                source.PlayDelayed(timeOffset);
            } else {
                source.Play();
                source.timeSamples = (int)(-timeOffset * clip.frequency);
            }

            // Seconds per sample, used to turn timeSamples into seconds.
            sampleScale = 1f / clip.frequency;
            currentSource = source;
            auxiliaryStarted = false;
        }

        private long auxStartTime;
        private double auxFreq;
        private float auxTimeOff;
        private bool auxiliaryStarted;

        private float AuxiliaryTime {
            get {
                return auxTimeOff + (float)((Stopwatch.GetTimestamp() - auxStartTime) * auxFreq);
            }
        }

        /// <summary>
        /// While the source plays, returns the sample position in seconds and stamps the time of
        /// that reading. On the first read after the source stops, it switches to extrapolating
        /// from that last reading. Example: last read at 30 s, then 2 s pass, giving 32 s. Only the
        /// next Play returns to sample time.
        /// </summary>
        public float CurrentTime {
            get {
                if(!auxiliaryStarted) {
                    if(!currentSource.isPlaying) {
                        auxiliaryStarted = true;
                        // Seconds per Stopwatch tick.
                        auxFreq = 1.0 / Stopwatch.Frequency;
                        return AuxiliaryTime;
                    } else {
                        auxStartTime = Stopwatch.GetTimestamp();
                        auxTimeOff = currentSource.timeSamples * sampleScale;
                        return auxTimeOff;
                    }
                } else {
                    return AuxiliaryTime;
                }
            }
        }
    }

    [SerializeField] private SongPart _songClip;
    [SerializeField] private MusicSong[] _friendSongs;
    [SerializeField] private string _songName;

    [SerializeField]
    private float _songVolume = 1.0f;

    private AudioSource source;
    private float fadeTimer;
    private FadeEnum fadingType;
    private float baseVolume = 1;
    private float fadeScale = 1;

    public bool HasFriend(MusicSong song) {
        return Array.IndexOf(_friendSongs, song) != -1;
    }

    public float BaseVolume {
        get { return baseVolume; }
        set { baseVolume = value; }
    }

    public float SongVolume {
        get { return _songVolume; }
    }

    public float CurrentTime {
        get { return _songClip.CurrentTime; }
    }

    public string SongName {
        get { return (!string.IsNullOrEmpty(_songName)) ? _songName : name; }
    }

    /// <summary>
    /// The source volume is volume * _songVolume. A nonzero fade starts silent and rises linearly
    /// over fadeTime seconds.
    /// </summary>
    public void StartSong(AudioSource source, float volume = 1, float fadeTime = 0, float startTime = 0) {
        this.source = source;
        _songClip.Play(source, startTime);
        baseVolume = volume;
        if(fadeTime == 0) {
            fadingType = FadeEnum.NotFading;
            source.volume = volume * _songVolume;
        } else {
            fadingType = FadeEnum.FadingIn;
            source.volume = 0f;
            fadeTimer = fadeTime;
            fadeScale = 1f / fadeTime;
        }
    }

    /// <summary>
    /// fadeScale turns the remaining time into the fraction of volume left.
    /// </summary>
    public void FadeOut(float time) {
        fadeTimer = time;
        fadeScale = 1f / time;
        fadingType = FadeEnum.FadingOut;
    }

    /// <summary>
    /// Example of a fade-out: over 2 s, after 0.5 s the source is at 0.75 * baseVolume *
    /// _songVolume. Once the timer passes zero the source stops, its clip is cleared and false is
    /// returned. A fade-in ends exactly at full volume, because the remaining fraction is clamped
    /// at 0.
    /// </summary>
    public bool Update() {
        if(fadingType == FadeEnum.FadingOut) {
            fadeTimer -= Time.deltaTime;
            float next = Mathf.Max(0, fadeTimer * fadeScale);
            source.volume = next * baseVolume * _songVolume;
            if(fadeTimer < 0f) {
                source.Stop();
                source.clip = null;
                return false;
            }
        } else if(fadingType == FadeEnum.FadingIn) {
            if(fadeTimer > 0f) {
                fadeTimer -= Time.deltaTime;
                float next = 1f - Mathf.Max(0, fadeTimer * fadeScale);
                source.volume = next * baseVolume * _songVolume;
            }
        }
        return true;
    }
}
