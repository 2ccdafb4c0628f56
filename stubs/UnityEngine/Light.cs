// Part of the engine stand-in: lights and projectors, which hold their settings and light nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point, Area }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public int cullingMask = -1;

        /// <summary>The enabled lights of a type in the scene that light the given layer (any layer when it is negative).</summary>
        public static Light[] GetLights(LightType type, int layer)
        {
            List<Light> found = new List<Light>();
            foreach (Light l in FindObjectsOfType<Light>())
                if (l.type == type && (layer < 0 || (l.cullingMask & (1 << layer)) != 0)) found.Add(l);
            return found.ToArray();
        }
    }

    public class Projector : Behaviour
    {
        public float aspectRatio = 1f;
        public float orthographicSize = 10f;
    }
}
