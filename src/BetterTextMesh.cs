/*
 * Builds a mesh with one quad per glyph from a string and a dynamic Font, laying out lines with
 * word wrapping, per-line alignment and an anchor. Setting Text marks the bounds dirty and calls
 * UpdateText. UpdateText requests the glyphs, reads TextSize (computed lazily by CalcTextBounds),
 * places the quads line by line and writes them into the mesh. CalcTextBounds, LineWidth,
 * SplitOverflowLines and UpdateText all decide line breaks through DoWrapHere, so measuring and
 * drawing use the same rule. A static list of live instances lets RequestFontChars ask a font for
 * every instance's text in one call. ApplyStringMeta changes font, material, scale and wrap width
 * relative to values captured once by Setup.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[ExecuteInEditMode]
public class BetterTextMesh : MonoBehaviour {
    [SerializeField] private string _text = string.Empty;
    [SerializeField] private Font _font;
    [SerializeField] private float _charScale = 1;
    [SerializeField] private float _lineSize = 1;
    [SerializeField] private Color _color = Color.white;
    /// <summary>
    /// Fraction of the spare line width placed before each line: 0 puts lines at the left, 0.5
    /// centers them and 1 puts them at the right.
    /// </summary>
    [SerializeField] private float _alignment = 0;
    /// <summary>
    /// Shifts the whole block by -width * x and +height * y. (0,0) starts the first line at the
    /// origin, running right and down; (0.5,0.5) centers the block on the origin.
    /// </summary>
    [SerializeField] private Vector2 _anchor = Vector2.zero;
    /// <summary>
    /// Zero or less turns wrapping off, because DoWrapHere then returns false. It is also the
    /// minimum width reported by CalcTextBounds.
    /// </summary>
    [SerializeField] private float _wrapSize = 0;
    /// <summary>
    /// Number of lines per chunk in SplitOverflowLines; 0 returns the whole string as one chunk.
    /// </summary>
    public int maxLines = 0;

    private Mesh mesh;
    private Material baseMat;
    private MeshRenderer meshRenderer;

    /// <summary>
    /// Filled only by Setup and emptied by OnDestroy, so instances that never ran Setup are not
    /// included in RequestFontChars.
    /// </summary>
    private static List<BetterTextMesh> allTextMeshes = new List<BetterTextMesh>();

    /// <summary>
    /// Cleared and refilled on every UpdateText instead of being allocated anew.
    /// </summary>
    private BetterList<Vector3> saveVerts = new BetterList<Vector3>();
    private BetterList<Vector2> saveCoords = new BetterList<Vector2>();
    private BetterList<Color> saveColors = new BetterList<Color>();
    private BetterList<int> saveTris = new BetterList<int>();

    /// <summary>
    /// Dirty flag read by TextSize. Text and ApplyStringMeta set it; CalcTextBounds clears it.
    /// </summary>
    private bool recalcBounds = true;
    private Vector2 textSize;
    /// <summary>
    /// These base values are captured once in Setup. ApplyStringMeta multiplies against them, so
    /// applying scales repeatedly doesn't compound.
    /// </summary>
    private Vector3 baseScale;
    private Font baseFont;
    private float baseWrapSize;
    private bool isSetup = false;

    public event OnChangeFunc OnTextChange;

    /// <summary>
    /// The first access also records the renderer's current material as baseMat, which
    /// ApplyStringMeta restores when the font returns to baseFont.
    /// </summary>
    private MeshRenderer Renderer {
        get {
            if(meshRenderer == null) {
                meshRenderer = GetComponent<MeshRenderer>();
                baseMat = meshRenderer.sharedMaterial;
            }
            return meshRenderer;
        }
    }

    /// <summary>
    /// Concatenates the text of every registered instance using this font and requests it in one
    /// call, so the font texture holds glyphs for all of them.
    /// </summary>
    public static void RequestFontChars(Font font) {
        StringBuilder sb = new StringBuilder();
        for(int i = 0; i < allTextMeshes.Count; i++) {
            if(allTextMeshes[i]._font == font) {
                sb.Append(allTextMeshes[i]._text);
            }
        }
        font.RequestCharactersInTexture(sb.ToString());
    }

    /// <summary>
    /// In edit mode a fresh Mesh is assigned as the shared mesh. In play mode MeshFilter.mesh gives
    /// this renderer its own instance to write into.
    /// </summary>
    private void GetMesh() {
        if(mesh == null) {
            if(!Application.isPlaying) {
                MeshFilter curr = gameObject.GetOrAddComponent<MeshFilter>();
                mesh = new Mesh();
                curr.sharedMesh = mesh;
            } else {
                MeshFilter curr = GetComponent<MeshFilter>();
                mesh = curr.mesh;
            }
        }
    }

    /// <summary>
    /// Idempotent through isSetup. Awake calls it in play mode, and ApplyStringMeta calls it when
    /// it runs before Awake or in edit mode.
    /// </summary>
    private void Setup() {
        if(!isSetup) {
            isSetup = true;
            allTextMeshes.Add(this);
            baseScale = transform.localScale;
            baseFont = _font;
            baseWrapSize = _wrapSize;
        }
    }

    private void Awake() {
        if(Application.isPlaying) {
            Setup();
        }
    }

    /// <summary>
    /// Subscribes only when a font is set at Start. OnDestroy unsubscribes regardless, and removing
    /// a handler that was never added has no effect.
    /// </summary>
    private void Start() {
        UpdateText();
        if(_font != null)
            Font.textureRebuilt += TextureUpdated;
    }

    private void OnDestroy() {
        if(mesh != null) {
            DestroyImmediate(mesh);
        }

        Font.textureRebuilt -= TextureUpdated;
        if(allTextMeshes != null) {
            allTextMeshes.Remove(this);
        }
    }

    /// <summary>
    /// Decides whether a line break belongs before text[index], given the current line width px. At
    /// whitespace it measures the whitespace run plus the following word and breaks if that
    /// overflows. At any other character it breaks only if that character alone overflows, so an
    /// overlong word is split. Example with wrapSize 10, px 8, text " ab c" and advances of 1: the
    /// space gives 9, 'a' 10, 'b' 11, so the result is true.
    /// </summary>
    private bool DoWrapHere(string text, int index, float px, float wrapSize) {
        if(wrapSize <= 0) return false;

        if(char.IsWhiteSpace(text[index])) {
            float scale = _charScale;
            bool foundC = false;
            for(int i = index; i < text.Length; i++) {
                char c = text[i];
                if(!char.IsWhiteSpace(c)) {
                    foundC = true;
                } else {
                    // The whitespace after the measured word ends the check; the word fits only if
                    // px stayed within wrapSize.
                    if(foundC)
                        return px > wrapSize;
                }
                CharacterInfo currChar;
                if(_font.GetCharacterInfo(c, out currChar)) {
                    px += currChar.advance * scale;
                    if(px > wrapSize) return true;
                }
            }
            // Reaching the end of the text without overflowing means no break.
            return false;
        } else {
            CharacterInfo currChar;
            if(_font.GetCharacterInfo(text[index], out currChar)) {
                px += currChar.advance * _charScale;
            }
            return px > wrapSize;
        }
    }

    /// <summary>
    /// Cuts the text into chunks of maxLines lines each, trims every chunk and drops empty ones.
    /// Example with maxLines 2: "a\nb\nc" becomes the chunks "a\nb" and "c".
    /// </summary>
    public string[] SplitOverflowLines(string str) {
        if(maxLines == 0) return new string[] { str };
        _font.RequestCharactersInTexture(str);

        float scale = _charScale;
        float px = 0;
        int linesPassed = 0;
        int lastI = 0;

        List<string> lines = new List<string>(1);

        for(int ci = 0; ci < str.Length; ci++) {
            char c = str[ci];

            bool wrapHere = DoWrapHere(str, ci, px, _wrapSize);
            if(c == '\n' || wrapHere) {
                linesPassed++;
                // The line counter restarts for each chunk, and the next chunk begins at the
                // breaking character, which Trim removes when it is whitespace.
                if(linesPassed >= maxLines) {
                    string line = str.Substring(lastI, ci - lastI).Trim();
                    if(line.Length > 0) lines.Add(line);
                    lastI = ci;
                    linesPassed = 0;
                }
                px = 0;
            }

            // Whitespace at a wrap point is consumed and adds no width to the new line.
            if(char.IsWhiteSpace(c) && wrapHere) continue;

            CharacterInfo currChar;
            if(_font.GetCharacterInfo(c, out currChar)) {
                px += currChar.advance * scale;
            }
        }
        string leftover = str.Substring(lastI, str.Length - lastI).Trim();
        if(leftover.Length > 0) lines.Add(leftover);

        return lines.ToArray();
    }

    /// <summary>
    /// Height starts at one line and gains one line per newline or wrap. Width is the widest line,
    /// but never less than the wrap size. Example: "ab\nc" with advances of 1, no glyph for the
    /// newline, charScale 1, lineSize 1 and no wrap gives (2, 2).
    /// </summary>
    private void CalcTextBounds() {
        float scale = _charScale;
        float width = 0;
        float maxWidth = Mathf.Max(0, _wrapSize);
        float height = _lineSize * scale;

        for(int ci = 0; ci < _text.Length; ci++) {
            char c = _text[ci];

            bool wrapHere = DoWrapHere(_text, ci, width, _wrapSize);
            if(c == '\n' || wrapHere) {
                height += _lineSize * scale;
                width = 0;
            }

            if(char.IsWhiteSpace(c) && wrapHere) continue;

            CharacterInfo currChar;
            if(_font.GetCharacterInfo(c, out currChar)) {
                width += currChar.advance * scale;
                maxWidth = Mathf.Max(maxWidth, width);
            }
        }

        textSize = new Vector2(maxWidth, height);
        recalcBounds = false;
    }

    public Vector2 TextSize {
        get {
            if(recalcBounds)
                CalcTextBounds();
            return textSize;
        }
    }

    /// <summary>
    /// Uses only the local scale, not the scale of parent transforms.
    /// </summary>
    public Vector2 ScaledTextSize {
        get {
            Vector2 unscaled = TextSize;
            Vector3 scale = transform.localScale;
            unscaled.x *= scale.x;
            unscaled.y *= scale.y;
            return unscaled;
        }
    }

    public string Text {
        get { return _text; }
        // The mesh is rebuilt before OnTextChange fires, so listeners see the new mesh and size.
        set {
            _text = value;
            recalcBounds = true;
            UpdateText();
            if(OnTextChange != null)
                OnTextChange(this);
        }
    }

    /// <summary>
    /// A null font in value falls back to baseFont, and the material is swapped only when the font
    /// actually changes. The wrap width is divided by the x scale so the wrapped width stays the
    /// same after scaling. Example: baseWrapSize 10 with scale.x 2 gives a local wrap width of 5 on
    /// a transform twice as wide. The mesh is not rebuilt here.
    /// </summary>
    public void ApplyStringMeta(StringHolder.OutString value) {
        if(!isSetup) Setup();
        Font f = _font;
        _font = value.font ?? baseFont;
        if(_font != f) {
            if(_font == baseFont) {
                if(baseMat != null)
                    Renderer.sharedMaterial = baseMat;
            } else {
                Renderer.sharedMaterial = FontMaterialMap.LookupFontMaterial(_font);
            }
        }
        Vector3 scale = baseScale;
        scale.x *= value.scale.x;
        scale.y *= value.scale.y;

        transform.localScale = scale;
        _wrapSize = baseWrapSize / value.scale.x;

        recalcBounds = true;
    }

    public StringHolder.OutString StringText {
        set {
            // The meta must be applied first so the rebuild triggered by Text uses the new font
            // and wrap width.
            ApplyStringMeta(value);
            Text = value.text;
        }
    }

    /// <summary>
    /// Sums advances from start until a newline or the next wrap point, giving the width of the
    /// line that starts there.
    /// </summary>
    private float LineWidth(string text, int start) {
        float px = 0;
        float scale = _charScale;
        for(int i = start; i < text.Length; i++) {
            char c = text[i];
            if(c == '\n' || DoWrapHere(text, i, px, _wrapSize))
                break;
            CharacterInfo currChar;
            if(_font.GetCharacterInfo(c, out currChar)) {
                px += currChar.advance * scale;
            }
        }
        return px;
    }

    /// <summary>
    /// Example: block width 10, line width 6 and alignment 0.5 give an offset of 2.
    /// </summary>
    private float CalcAlignmentOffset(string text, int startI, float width, float alignment) {
        float w;
        w = LineWidth(text, startI);
        return (width - w) * alignment;
    }

    private static void Swap<T>(ref T a, ref T b) {
        T temp = b;
        b = a;
        a = temp;
    }

    /// <summary>
    /// Runs when a font texture is rebuilt, because existing glyph UVs may have moved. It passes
    /// false so no characters are requested again from inside the rebuild notification.
    /// </summary>
    private void TextureUpdated(Font font) {
        if(font == _font) {
            UpdateText(false);
        }
    }

    private void UpdateText(bool requestChars = true) {
        if(_font == null)
            return;
        if(requestChars) {
            RequestFontChars(_font);
            _font.RequestCharactersInTexture(_text);
        }
        // Reading TextSize recomputes the bounds if they are dirty, before the layout needs them.
        Vector2 size = TextSize;
        float alignX = -size.x * _anchor.x, alignY = size.y * _anchor.y;
        BetterList<Vector3> verts = saveVerts;
        BetterList<Vector2> tcoords = saveCoords;
        BetterList<Color> colors = saveColors;
        BetterList<int> tris = saveTris;

        verts.Clear();
        tcoords.Clear();
        colors.Clear();
        tris.Clear();

        float scale = _charScale;
        // Three quarters of the font line height is subtracted from each glyph's Y, so the first
        // line sits below currY rather than on it.
        float shiftY = _font.lineHeight * 3f / 4;
        float lineWidth = 0;

        string text = _text;

        float currX = alignX + CalcAlignmentOffset(text, 0, size.x, _alignment);
        float currY = alignY;

        for(int ci = 0; ci < text.Length; ci++) {
            char c = text[ci];

            bool wrapHere = DoWrapHere(text, ci, lineWidth, _wrapSize);
            if(c == '\n' || wrapHere) {
                currY -= _lineSize * scale;
                int alignI = ci;
                // Measuring the next line skips the newline or the consumed whitespace. A
                // non-whitespace break character starts the new line, so it is included.
                if(c == '\n' || (wrapHere && char.IsWhiteSpace(c))) alignI++;
                currX = alignX + CalcAlignmentOffset(text, alignI, size.x, _alignment);
                lineWidth = 0;
            }

            float advance = 0;

            // Whitespace produces no quad, only an advance, and whitespace at a wrap point
            // produces no advance.
            if(char.IsWhiteSpace(c)) {
                CharacterInfo currChar;
                if(!wrapHere && _font.GetCharacterInfo(c, out currChar)) {
                    advance = currChar.advance * scale;
                }
            } else {
                CharacterInfo currChar;
                if(c != '\n')
                if(_font.GetCharacterInfo(c, out currChar)) {
                // Index of this quad's first vertex, used as the base for its triangle indices.
                int vi = verts.Count;

                float charLeft = currX + currChar.minX * scale;
                float charRight = currX + currChar.maxX * scale;

                float charTop = currY + (currChar.maxY - shiftY) * scale;
                float charBottom = currY + (currChar.minY - shiftY) * scale;

                // Vertices go in the order top-left, top-right, bottom-left, bottom-right,
                // matching the UVs and triangles below.
                verts.Add(new Vector3(charLeft, charTop, 0));
                verts.Add(new Vector3(charRight, charTop, 0));
                verts.Add(new Vector3(charLeft, charBottom, 0));
                verts.Add(new Vector3(charRight, charBottom, 0));

                tcoords.Add(currChar.uvTopLeft); //tl
                tcoords.Add(currChar.uvTopRight); //tr
                tcoords.Add(currChar.uvBottomLeft); //bl
                tcoords.Add(currChar.uvBottomRight); //br

                colors.Add(_color);
                colors.Add(_color);
                colors.Add(_color);
                colors.Add(_color);

                // Two triangles, (0,1,2) and (2,1,3), cover the quad.
                tris.Add(vi + 0);
                tris.Add(vi + 1);
                tris.Add(vi + 2);
                tris.Add(vi + 2);
                tris.Add(vi + 1);
                tris.Add(vi + 3);

                advance = currChar.advance * scale;
                }
            }

            currX += advance;
            lineWidth += advance;
        }

        GetMesh();
        // Clearing first keeps old triangle indices from pointing past a shorter new vertex array.
        mesh.Clear();
        mesh.vertices = verts.ToArray();
        mesh.uv = tcoords.ToArray();
        mesh.colors = colors.ToArray();
        mesh.triangles = tris.ToArray();
        mesh.RecalculateBounds();
    }

    /// <summary>
    /// Requests the glyphs every frame so they stay in the font texture; the mesh is not rebuilt
    /// here.
    /// </summary>
    private void Update() {
        if(_font != null)
            _font.RequestCharactersInTexture(_text);
    }

    public delegate void OnChangeFunc(BetterTextMesh mesh);
}
