// Part of the engine stand-in: AnimationCurve, keys joined by cubic Hermite segments.
// Keys are kept sorted by time; before the first key and after the last the curve is constant.
namespace UnityEngine
{
    [System.Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// A public array here, so changing an element changes the curve at once; Unity's keys
        /// property returns a copy, and only assigning a whole array takes effect.
        /// </summary>
        public Keyframe[] keys;

        public AnimationCurve()
        {
            keys = new Keyframe[0];
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys != null ? (Keyframe[])keys.Clone() : new Keyframe[0];
        }

        public int length { get { return keys != null ? keys.Length : 0; } }

        public Keyframe this[int index] { get { return keys[index]; } }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public float Evaluate(float time)
        {
            int n = length;
            if (n == 0)
            {
                return 0f;
            }
            if (n == 1 || time <= keys[0].time)
            {
                return keys[0].value;
            }
            if (time >= keys[n - 1].time)
            {
                return keys[n - 1].value;
            }
            int lo = 0;
            int hi = n - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (keys[mid].time <= time)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }
            Keyframe k0 = keys[lo];
            Keyframe k1 = keys[hi];
            float dt = k1.time - k0.time;
            if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        // Returns the new key's index, or -1 when a key already sits at that time.
        public int AddKey(Keyframe key)
        {
            int n = length;
            int index = 0;
            while (index < n && keys[index].time < key.time)
            {
                index++;
            }
            if (index < n && keys[index].time == key.time)
            {
                return -1;
            }
            Keyframe[] grown = new Keyframe[n + 1];
            for (int i = 0; i < index; i++)
            {
                grown[i] = keys[i];
            }
            grown[index] = key;
            for (int i = index; i < n; i++)
            {
                grown[i + 1] = keys[i];
            }
            keys = grown;
            return index;
        }

        public int AddKey(float time, float value)
        {
            // No tangents are computed for the new key, unlike Unity, which gives a key added by
            // time and value smooth tangents.
            return AddKey(new Keyframe(time, value));
        }

        public void RemoveKey(int index)
        {
            int n = length;
            if (index < 0 || index >= n)
            {
                throw new System.ArgumentOutOfRangeException("index");
            }
            Keyframe[] shrunk = new Keyframe[n - 1];
            for (int i = 0, j = 0; i < n; i++)
            {
                if (i != index)
                {
                    shrunk[j++] = keys[i];
                }
            }
            keys = shrunk;
        }

    }
}
