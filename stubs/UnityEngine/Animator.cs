// Part of the engine stand-in: the Animator. It has no controller; its states are clips, the first one
// the default state, and the current state's time follows game time and speed whenever it is read.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }

        public float length { get; internal set; }
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        /// <summary>Stand-in only: the controller's states, one clip each, played by name.</summary>
        [SerializeField] AnimationClip[] _states = new AnimationClip[0];
        readonly Runtime runtime = new Runtime();

        class Runtime
        {
            public bool started;
            public AnimationClip current;
            public float time, lastSync;
        }

        void Sync()
        {
            float now = Time.time;
            if (!runtime.started)
            {
                runtime.started = true;
                runtime.current = _states.Length > 0 ? _states[0] : null;
            }
            else if (isActiveAndEnabled) runtime.time += (now - runtime.lastSync) * speed;
            runtime.lastSync = now;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            Sync();
            foreach (AnimationClip c in _states)
                if (c != null && c.name == stateName)
                {
                    runtime.current = c;
                    runtime.time = normalizedTime * c.length;
                    return;
                }
            Debug.LogWarning("Animator.Play: no state named " + stateName);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Sync();
            AnimationClip c = runtime.current;
            float length = c != null ? c.length : 0f;
            return new AnimatorStateInfo
            {
                length = length,
                normalizedTime = length > 0f ? runtime.time / length : 0f
            };
        }
    }
}
