// Part of the engine stand-in: materials (named properties kept in dictionaries) and shaders.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        Shader() { }

        /// <summary>The shader of that name; the same object each time for the same name.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Any non-null name gives a shader here, unlike Unity, whose Shader.Find returns null
            // for a shader it cannot find.
            if (!found.TryGetValue(name, out Shader s))
            {
                s = new Shader { objectName = name };
                found[name] = s;
            }
            return s;
        }
    }

    public class Material : Object, ICopyable
    {
        const string MainColor = "_Color", MainTex = "_MainTex";

        public Shader shader;
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        Material() { colors[MainColor] = Color.white; }

        public Material(Shader shader) : this() { this.shader = shader; }

        public Material(Material source)
        {
            objectName = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public void CopyPropertiesFromMaterial(Material source)
        {
            shader = source.shader;
            Copy(source.colors, colors);
            Copy(source.floats, floats);
            Copy(source.vectors, vectors);
            Copy(source.textures, textures);
            Copy(source.offsets, offsets);
        }

        static void Copy<T>(Dictionary<string, T> from, Dictionary<string, T> to)
        {
            if (ReferenceEquals(from, to)) return;
            to.Clear();
            foreach (var pair in from) to[pair.Key] = pair.Value;
        }

        Object ICopyable.Copy() { return new Material(this); }

        public Color color { get { return GetColor(MainColor); } set { SetColor(MainColor, value); } }

        public Texture mainTexture { get { return GetTexture(MainTex); } set { SetTexture(MainTex, value); } }

        public Vector2 mainTextureOffset
        {
            get { return offsets.TryGetValue(MainTex, out Vector2 v) ? v : Vector2.zero; }
            set { offsets[MainTex] = value; }
        }

        public void SetColor(string name, Color value) { colors[name] = value; }

        public Color GetColor(string name) { return colors.TryGetValue(name, out Color c) ? c : new Color(0f, 0f, 0f, 0f); }

        public void SetFloat(string name, float value) { floats[name] = value; }

        public float GetFloat(string name) { return floats.TryGetValue(name, out float f) ? f : 0f; }

        public void SetVector(string name, Vector4 value) { vectors[name] = value; }

        public Vector4 GetVector(string name) { return vectors.TryGetValue(name, out Vector4 v) ? v : new Vector4(); }

        public void SetTexture(string name, Texture value) { textures[name] = value; }

        public Texture GetTexture(string name) { return textures.TryGetValue(name, out Texture t) ? t : null; }
    }
}
