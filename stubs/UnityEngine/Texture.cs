// Part of the engine stand-in: textures. Texture2D keeps a real pixel buffer (row 0 at the bottom) and
// reads and writes PNG files; render textures hold their settings only, since nothing is drawn.
namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2 }

    public class Texture : Object
    {
        [SerializeField] protected int _width, _height;
        public FilterMode filterMode = FilterMode.Bilinear;

        public int width { get { return _width; } }

        public int height { get { return _height; } }
    }

    public class Texture2D : Texture, ICopyable
    {
        Color[] pixels;
        public TextureFormat format = TextureFormat.RGBA32;

        Texture2D() { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            _width = width;
            _height = height;
            this.format = format;
        }

        Object ICopyable.Copy()
        {
            Texture2D t = new Texture2D(_width, _height, format, false) { filterMode = filterMode };
            t.pixels = (Color[])Pixels().Clone();
            return t;
        }

        Color[] Pixels()
        {
            int count = Mathf.Max(0, _width) * Mathf.Max(0, _height);
            if (pixels == null || pixels.Length != count) pixels = new Color[count];
            return pixels;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= _width || y >= _height) return;
            Pixels()[y * _width + x] = color;
        }

        public Color[] GetPixels() { return (Color[])Pixels().Clone(); }

        public void SetPixels(Color[] colors)
        {
            Color[] p = Pixels();
            if (colors == null || colors.Length < p.Length)
            {
                Debug.LogError("Texture2D.SetPixels: array size does not match the texture.");
                return;
            }
            System.Array.Copy(colors, p, p.Length);
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>Changes the size; the contents become blank.</summary>
        public bool Resize(int width, int height)
        {
            _width = width;
            _height = height;
            pixels = null;
            return true;
        }

        /// <summary>Copies the given region of the active render target. Nothing is drawn, so the pixels read are opaque black.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, Color.black);
        }

        public byte[] EncodeToPNG() { return PngCodec.Encode(_width, _height, Pixels()); }

        /// <summary>Replaces size and pixels with a decoded PNG; false (texture unchanged) for data it can't read.</summary>
        public bool LoadImage(byte[] data)
        {
            if (!PngCodec.TryDecode(data, out int w, out int h, out Color[] decoded)) return false;
            _width = w;
            _height = h;
            pixels = decoded;
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        bool created;
        public int depth;
        public RenderTextureFormat format;

        RenderTexture() { }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            _width = width;
            _height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        public bool Create() { created = true; return true; }

        public bool IsCreated() { return created; }
    }
}
