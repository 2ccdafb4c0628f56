// Part of the engine stand-in: Gradient with its colour and alpha keys.
namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1
    }

    [System.Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [System.Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    // Colour and alpha are looked up separately, each between the two keys around t (keys sorted by time);
    // Blend interpolates linearly, Fixed takes the next key's value.
    [System.Serializable]
    public class Gradient
    {
        /// <summary>
        /// Unity's colorKeys and alphaKeys are properties that give and take copies of the arrays
        /// and allow at most eight keys. Here they are plain fields with no limit, so changing an
        /// array element changes the gradient directly. Evaluate expects the keys in time order.
        /// </summary>
        public GradientColorKey[] colorKeys;
        public GradientAlphaKey[] alphaKeys;
        public GradientMode mode;

        public Gradient()
        {
            colorKeys = new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
            alphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
            mode = GradientMode.Blend;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (colorKeys != null && colorKeys.Length > 0)
            {
                int i = 0;
                while (i < colorKeys.Length && colorKeys[i].time < time)
                {
                    i++;
                }
                if (i == 0)
                {
                    c = colorKeys[0].color;
                }
                else if (i == colorKeys.Length)
                {
                    c = colorKeys[i - 1].color;
                }
                else
                {
                    c = Color.Lerp(colorKeys[i - 1].color, colorKeys[i].color, Fraction(colorKeys[i - 1].time, colorKeys[i].time, time));
                }
            }
            float a = 1f;
            if (alphaKeys != null && alphaKeys.Length > 0)
            {
                int i = 0;
                while (i < alphaKeys.Length && alphaKeys[i].time < time)
                {
                    i++;
                }
                if (i == 0)
                {
                    a = alphaKeys[0].alpha;
                }
                else if (i == alphaKeys.Length)
                {
                    a = alphaKeys[i - 1].alpha;
                }
                else
                {
                    a = Mathf.Lerp(alphaKeys[i - 1].alpha, alphaKeys[i].alpha, Fraction(alphaKeys[i - 1].time, alphaKeys[i].time, time));
                }
            }
            c.a = a;
            return c;
        }

        float Fraction(float t0, float t1, float time)
        {
            if (mode == GradientMode.Fixed)
            {
                return 1f;
            }
            return Mathf.InverseLerp(t0, t1, time);
        }
    }
}
