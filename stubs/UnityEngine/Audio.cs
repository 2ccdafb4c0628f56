// Part of the engine stand-in: audio clips and sources. Nothing is heard; a playing source's position
// follows the real (unscaled) clock and pitch whenever it is read, and a clip that does not loop stops
// at its end. A clip of unknown (zero) length plays until stopped.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField] int _samples;
        [SerializeField] int _frequency = 44100;
        [SerializeField] int _channels = 1;

        AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { objectName = name, _samples = lengthSamples, _channels = channels, _frequency = frequency };
        }

        public int samples { get { return _samples; } }

        public int frequency { get { return _frequency; } }

        public int channels { get { return _channels; } }

        public float length { get { return _frequency > 0 ? (float)_samples / _frequency : 0f; } }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public bool ignoreListenerVolume;
        public bool bypassEffects;
        readonly Playback state = new Playback();

        class Playback
        {
            public bool touched, playing, paused;
            public float position, since;
        }

        static float Now { get { return Time.unscaledTime; } }

        float ClipLength { get { return clip != null ? clip.length : 0f; } }

        /// <summary>Brings the playback position up to now. The first look at a source that plays on awake starts it.</summary>
        void Sync()
        {
            if (!state.touched)
            {
                state.touched = true;
                // Playback counts from this first read, so a source first looked at late has
                // advanced less than in Unity, where it starts at Awake.
                if (playOnAwake && clip != null && isActiveAndEnabled && !Engine.IsAsset(gameObject)) Begin(0f);
            }
            if (!state.playing || state.paused) return;
            if (!isActiveAndEnabled) { Stop(); return; }
            float now = Now;
            if (now > state.since)
            {
                // A negative pitch still moves forward here at its absolute rate, unlike Unity,
                // which plays the clip backwards.
                state.position += (now - state.since) * Mathf.Abs(pitch);
                state.since = now;
            }
            float length = ClipLength;
            if (length > 0f && state.position >= length)
            {
                if (loop) state.position %= length;
                else { state.playing = false; state.position = 0f; }
            }
        }

        void Begin(float delay)
        {
            state.touched = true;
            state.playing = true;
            state.paused = false;
            state.position = 0f;
            state.since = Now + delay;
        }

        bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        public bool isPlaying
        {
            get
            {
                Sync();
                return state.playing && !state.paused;
            }
        }

        public float time
        {
            get { Sync(); return state.position; }
            set
            {
                Sync();
                float length = ClipLength;
                state.position = Mathf.Max(0f, length > 0f ? Mathf.Min(value, length) : value);
                if (Now > state.since) state.since = Now;
            }
        }

        public int timeSamples
        {
            get { return clip != null ? (int)(time * clip.frequency) : 0; }
            set { if (clip != null && clip.frequency > 0) time = (float)value / clip.frequency; }
        }

        /// <summary>Plays the clip from its start, or goes on from where a paused source stopped.</summary>
        public void Play()
        {
            Sync();
            if (clip == null || !CanPlay()) return;
            if (!state.playing || !state.paused) Begin(0f);
            else
            {
                state.paused = false;
                if (Now > state.since) state.since = Now;
            }
        }

        public void PlayDelayed(float delay)
        {
            Sync();
            if (clip == null || !CanPlay()) return;
            Begin(Mathf.Max(0f, delay));
        }

        public void Pause()
        {
            Sync();
            if (state.playing) state.paused = true;
        }

        public void Stop()
        {
            state.touched = true;
            state.playing = state.paused = false;
            state.position = 0f;
        }
    }
}
