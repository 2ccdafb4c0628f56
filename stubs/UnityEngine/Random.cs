// Part of the engine stand-in: the seedable random source.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random source = new System.Random(0);

        public static float value { get { return (float)source.NextDouble(); } }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        public static int Range(int min, int max) { return max <= min ? min : source.Next(min, max); }

        public static Vector3 onUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f || v.sqrMagnitude < 1e-6f);
                return v.normalized;
            }
        }

        public static Vector3 insideUnitSphere { get { return onUnitSphere * Mathf.Pow(value, 1f / 3f); } }

        /// <summary>Starts the sequence again from its seed, so each fresh start draws the same numbers.</summary>
        internal static void Reset() { source = new System.Random(0); }

    }
}
