// Part of the engine stand-in: fonts with glyph metrics, and text meshes. A font's glyphs are either
// listed in characterInfo or, for a dynamic font, made up (a simple fixed-width face scaled by
// fontSize) when they are requested into its texture.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct CharacterInfo
    {
        public int index;
        public int size;
        public int advance;
        public int bearing;
        public int minX, maxX, minY, maxY;
        public Vector2 uvBottomLeft, uvBottomRight, uvTopLeft, uvTopRight;
    }

    public class Font : Object
    {
        const int AtlasColumns = 16;

        public Material material;
        public int fontSize = 16;
        public int lineHeight = 18;
        public bool dynamic = true;
        public CharacterInfo[] characterInfo = new CharacterInfo[0];
        readonly Dictionary<char, CharacterInfo> requested = new Dictionary<char, CharacterInfo>();

        /// <summary>
        /// Unity raises this event when a dynamic font's texture is rebuilt, but this stub never
        /// raises it, so handlers attached here are never called.
        /// </summary>
        public static event Action<Font> textureRebuilt;

        public Font() { }

        public void RequestCharactersInTexture(string characters)
        {
            if (!dynamic || characters == null) return;
            foreach (char c in characters)
                if (!requested.ContainsKey(c) && !Listed(c, out _)) requested[c] = MakeGlyph(c, requested.Count);
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info)
        {
            return Listed(ch, out info) || requested.TryGetValue(ch, out info);
        }

        bool Listed(char ch, out CharacterInfo info)
        {
            foreach (CharacterInfo ci in characterInfo)
                if (ci.index == ch) { info = ci; return true; }
            info = new CharacterInfo();
            return false;
        }

        CharacterInfo MakeGlyph(char c, int slot)
        {
            // Unity takes glyph metrics from the font's real outlines, but here every glyph is the
            // same width: round(0.6 × fontSize), so 10 at size 16. Glyphs rise to 0.75 × fontSize
            // and drop 0.2 × fontSize below the baseline. Whitespace gets a zero-size box.
            int advance = Mathf.Max(1, Mathf.RoundToInt(fontSize * 0.6f));
            float cell = 1f / AtlasColumns;
            float u = (slot % AtlasColumns) * cell, v = 1f - (slot / AtlasColumns + 1) * cell;
            bool blank = char.IsWhiteSpace(c);
            return new CharacterInfo
            {
                index = c,
                size = fontSize,
                advance = advance,
                minX = 0,
                maxX = blank ? 0 : advance,
                minY = blank ? 0 : -Mathf.RoundToInt(fontSize * 0.2f),
                maxY = blank ? 0 : Mathf.RoundToInt(fontSize * 0.75f),
                uvBottomLeft = new Vector2(u, v),
                uvBottomRight = new Vector2(u + cell, v),
                uvTopLeft = new Vector2(u, v + cell),
                uvTopRight = new Vector2(u + cell, v + cell)
            };
        }

    }

    public class TextMesh : Component
    {
        public string text = "";
        public Font font;
        public Color color = Color.white;
        public float characterSize = 1f;
        public int fontSize;

        /// <summary>The text's box in local space, measured from the font's glyphs: the text hangs right and down from
        /// its origin, one world unit per ten glyph pixels at characterSize 1.</summary>
        internal bool TryLocalBounds(out Bounds local)
        {
            local = new Bounds();
            if (font == null) return false;
            string s = text ?? "";
            font.RequestCharactersInTexture(s);
            float scale = characterSize * 0.1f * (fontSize > 0 && font.fontSize > 0 ? (float)fontSize / font.fontSize : 1f);
            float widest = 0f, line = 0f;
            int lines = 1;
            foreach (char c in s)
            {
                if (c == '\n') { lines++; line = 0f; continue; }
                if (font.GetCharacterInfo(c, out CharacterInfo ci)) line += ci.advance;
                widest = Mathf.Max(widest, line);
            }
            Vector3 size = new Vector3(widest * scale, lines * font.lineHeight * scale, 0f);
            local = new Bounds(new Vector3(size.x * 0.5f, -size.y * 0.5f, 0f), size);
            return true;
        }
    }
}
