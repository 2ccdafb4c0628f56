// Part of the engine stand-in: the legacy Animation component, its states and clips. No pose is applied;
// a playing state's time follows game time (Time.time) and its speed whenever it is read, and a state
// that neither loops nor clamps stops at the end of its clip.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationClip : Object
    {
        public float length;
        public WrapMode wrapMode;
    }

    public class AnimationState
    {
        readonly Animation owner;
        float _time, _speed = 1f, lastSync;
        bool _enabled;
        public WrapMode wrapMode;

        internal AnimationState(Animation owner, AnimationClip clip)
        {
            this.owner = owner;
            this.clip = clip;
            name = clip.name;
            wrapMode = clip.wrapMode != WrapMode.Default ? clip.wrapMode : owner.wrapMode;
        }

        public string name { get; private set; }

        public AnimationClip clip { get; private set; }

        public float length { get { return clip.length; } }

        /// <summary>Advances time by the game time passed since the last look; a Once state past its end stops and rewinds.</summary>
        internal void Sync()
        {
            float now = Time.time, dt = now - lastSync;
            lastSync = now;
            if (!_enabled || dt <= 0f || !owner.isActiveAndEnabled) return;
            _time += dt * _speed;
            bool ends = wrapMode == WrapMode.Once || wrapMode == WrapMode.Default;
            if (ends && (_speed > 0f ? _time >= length : _speed < 0f && _time <= 0f))
            {
                _enabled = false;
                _time = 0f;
            }
        }

        internal void Begin()
        {
            Sync();
            _enabled = true;
            _time = 0f;
        }

        internal void Halt()
        {
            _enabled = false;
            _time = 0f;
        }

        public bool enabled { get { Sync(); return _enabled; } set { Sync(); _enabled = value; } }

        public float time { get { Sync(); return _time; } set { Sync(); _time = value; } }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        public float speed { get { return _speed; } set { Sync(); _speed = value; } }
    }

    public class Animation : Behaviour, IEnumerable
    {
        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        [SerializeField] AnimationClip[] _animations = new AnimationClip[0];
        readonly Runtime runtime = new Runtime();

        class Runtime
        {
            public bool built;
            public readonly List<AnimationState> states = new List<AnimationState>();
        }

        /// <summary>The states, made from the clips on first use; a component that plays automatically starts its default clip then.</summary>
        List<AnimationState> States()
        {
            if (!runtime.built)
            {
                runtime.built = true;
                foreach (AnimationClip c in _animations) if (c != null) AddState(c);
                if (clip != null && this[clip.name] == null) AddState(clip);
                if (playAutomatically && clip != null && isActiveAndEnabled && !Engine.IsAsset(gameObject)) Play(clip.name);
            }
            return runtime.states;
        }

        void AddState(AnimationClip c)
        {
            runtime.states.RemoveAll(s => s.name == c.name);
            runtime.states.Add(new AnimationState(this, c));
        }

        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState s in States()) if (s.name == name) return s;
                return null;
            }
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in States()) if (s.enabled) return true;
                return false;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s != null && s.enabled;
        }

        public bool Play() { return clip != null && Play(clip.name); }

        /// <summary>Plays the named state from its start, or lets it go on if it already plays; the other states stop.</summary>
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (AnimationState s in runtime.states) if (s != state) s.Halt();
            if (!state.enabled) state.Begin();
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in States()) s.Halt();
        }

        public void Sample()
        {
            foreach (AnimationState s in States()) s.Sync();
        }

        public IEnumerator GetEnumerator() { return States().ToArray().GetEnumerator(); }
    }
}
