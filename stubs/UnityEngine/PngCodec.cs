// Part of the engine stand-in: PNG writing and reading for Texture2D, handed on to the BigGustave package.
// Texture rows run bottom to top, PNG rows top to bottom.
using System;
using System.IO;
using BigGustave;

namespace UnityEngine
{
    internal static class PngCodec
    {
        internal static byte[] Encode(int width, int height, Color[] pixels)
        {
            PngBuilder builder = PngBuilder.Create(width, height, true);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    builder.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, height - 1 - y);
                }
            using (MemoryStream stream = new MemoryStream())
            {
                builder.Save(stream);
                return stream.ToArray();
            }
        }

        internal static bool TryDecode(byte[] data, out int width, out int height, out Color[] pixels)
        {
            width = height = 0;
            pixels = null;
            Png png;
            try { png = Png.Open(data); }
            catch (Exception) { return false; }
            width = png.Width;
            height = png.Height;
            pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Pixel p = png.GetPixel(x, height - 1 - y);
                    pixels[y * width + x] = new Color32(p.R, p.G, p.B, p.A);
                }
            return true;
        }
    }
}
