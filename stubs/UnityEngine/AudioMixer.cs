// Part of the engine stand-in: audio mixers, which keep their exposed parameters' values.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        AudioMixer() { }

        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        /// <summary>False, with value 0, for a parameter never set.</summary>
        public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
    }
}
