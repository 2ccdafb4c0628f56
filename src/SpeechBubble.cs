/*
 * Text bubble whose background is sized to its text and whose tail points at a speaker. Show fills
 * in the text, scale and font, sizes the background, hands the position to a Positioner and starts
 * the show tween. UpdateTail runs every LateUpdate, after the positioner has moved the bubble. The
 * speaker's position is mapped into the bubble's plane and put on the straight part of the nearest
 * edge, or else on a rounded corner. Running in edit mode lets text changes resize the background
 * in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SpeechBubble : OverlayWindow {
    [SerializeField, Multiline]
    private string _text;

    [SerializeField]
    private TextMesh _mesh;

    private Renderer textRenderer;
    private Vector3 baseScale;
    private Font baseFont;
    private Material baseMat;

    [SerializeField]
    private NineSlice _background;
    [SerializeField]
    private Transform _tail;
    [SerializeField]
    private Vector2 _textBorder = Vector2.zero;
    [SerializeField]
    private Vector2 _tailBorder = Vector2.zero;
    [SerializeField]
    private float _tailRadius;
    [SerializeField]
    private Vector3 _tailOffset = Vector3.zero;


    [SerializeField]
    private Transform _speechTarget;

    [SerializeField]
    private ObjectTweener _tweener;

    [SerializeField]
    private Positioner _positioner;

    /// <summary>
    /// Caches the renderer together with its original material, which Show restores for the base
    /// font.
    /// </summary>
    private Renderer TextRenderer { get {
            if(textRenderer == null) {
                textRenderer = _mesh.GetComponent<Renderer>();
                baseMat = textRenderer.sharedMaterial;
            }
            return textRenderer;
        }
    }

    /// <summary>
    /// The renderer is briefly unparented with no rotation, so its bounds give the unrotated size
    /// without parent scale. Resetting localScale is needed because unparenting keeps the world
    /// scale.
    /// </summary>
    public Vector3 TextSize { get {
            Transform T = TextRenderer.transform;
            Quaternion r = T.localRotation;
            Vector3 s = T.localScale;
            Transform P = T.parent;

            T.parent = null;
            T.rotation = Quaternion.identity;
            T.localScale = s;
            Vector3 sz = TextRenderer.bounds.size;

            T.parent = P;
            T.localRotation = r;
            T.localScale = s;

            return sz;
        }
    }


    public string Text { get { return _text; } set { _text = value; UpdateText(); } }



    public void SetText(string text, Transform mrSpeaker = null) {
        _speechTarget = mrSpeaker;
        Text = text;
    }

    public void Show(Vector3 pos, float size, StringHolder.OutString text, Vector3 offset, Transform mrSpeaker = null, bool followSpeaker = false) {
        gameObject.SetActive(true);
        _text = text.text;
        _speechTarget = mrSpeaker;

        Vector3 newScale = baseScale;
        newScale.x *= text.scale.x;
        newScale.y *= text.scale.y;
        // The per-string scale multiplies the scale captured in Awake, so repeated calls do not
        // compound.
        TextRenderer.transform.localScale = newScale;

        Font oldFont = _mesh.font;
        _mesh.font = text.font ?? baseFont;
        // The material changes only when the font does; fonts other than the base one get a
        // looked-up material.
        if(_mesh.font != oldFont) {
            if(_mesh.font == baseFont) {
                TextRenderer.sharedMaterial = baseMat;
            } else {
                TextRenderer.sharedMaterial = FontMaterialMap.LookupFontMaterial(_mesh.font);
            }
        }

        // The tail waits until the positioner has moved the bubble.
        UpdateText(false);

        var bgSize = _background.ScaledSize;
        float offsetY = size + bgSize.y;
        Vector3 screenOffset = new Vector3(0, offsetY, 0);
        if(followSpeaker && mrSpeaker != null) {
            _positioner.SetTarget(mrSpeaker, offset, bgSize, screenOffset);
        } else {
            _positioner.SetTargetPos(pos, bgSize, screenOffset);
        }
        UpdateTail();
        _tweener.Show();
    }

    public void Hide() {
        _tweener.Hide();
    }

    /// <summary>
    /// Base values are recorded only in play mode.
    /// </summary>
    void Awake() {
        if(Application.isPlaying) {
            baseScale = TextRenderer.transform.localScale;
            baseFont = _mesh.font;
        }

    }

    /// <summary>
    /// Tries a straight edge first and the corner arc otherwise, then converts the point and normal
    /// to world space.
    /// </summary>
    bool CalculateTailPosition(Vector3 worldPos, out Vector3 P, out Vector3 N) {
        Vector2 pos = _positioner.RelativeScreenPos(transform, worldPos);
        Vector2 pos2, N2;
        if(!GetBorderLinePoint(pos, out pos2, out N2)) {
            GetBorderCirclePoint(pos, out pos2, out N2);
        }

        Vector3 XP = Vector3.right * pos2.x;
        Vector3 YP = Vector3.up * pos2.y;
        P = transform.TransformPoint(XP + YP);
        N = transform.TransformDirection(new Vector2(N2.x, N2.y));
        return true;
    }

    void UpdateTail() {
        if(_tail != null) {
            if(_speechTarget != null) {
                Vector3 P, N;
                if(CalculateTailPosition(_speechTarget.position, out P, out N)) {
                    _tail.gameObject.SetActive(true);
                    // The tail is pushed out along the normal by _tailOffset.x and along the
                    // bubble's forward by _tailOffset.y. Its up axis points back into the bubble.
                    _tail.position = P + N*_tailOffset.x + transform.forward*_tailOffset.y;
                    _tail.localRotation = Quaternion.LookRotation(Vector3.forward, -N);
                } else {
                    _tail.gameObject.SetActive(false);
                }
            } else {
                _tail.gameObject.SetActive(false);
            }
        }
    }

    void UpdateText(bool updateTail = true) {
        if(_mesh != null) {
            if(textRenderer == null) {
                textRenderer = _mesh.GetComponent<Renderer>();
                baseMat = textRenderer.sharedMaterial;
            }
            _mesh.text = _text;

            if(_background != null) {
                var size = TextSize;
                // Example: text of 3 by 1 with a _textBorder of (0.5, 0.4) gives a 3.5 by 1.4
                // background.
                _background.ScaledSize = new Vector2(size.x + _textBorder.x, size.y + _textBorder.y);
            }

            if(updateTail) {
                UpdateTail();
            }
        }
    }


    /// <summary>
    /// Projects P0 onto segment L0→L1 and fails if the projection falls outside it. Example: L0 (2,
    /// 1), L1 (-2, 1) and P0 (0, 3) give c1 8, c2 16, b 0.5 and P (0, 1).
    /// </summary>
    static bool ClosestLinePoint(Vector2 L0, Vector2 L1, Vector2 P0, out Vector2 P) {
        Vector2 V = (L1-L0);
        Vector2 W = (P0-L0);
        float c1 = Vector2.Dot(W, V);
        if(c1 < 0) {
            P = Vector2.zero;
            return false;
        }
        float c2 = Vector2.Dot(V,V);
        if(c2 <= c1 ) {
            P = Vector2.zero;
            return false;
        }
        float b = c1 / c2;
        P = L0 + V * b;
        return true;
    }

    /// <summary>
    /// The normal is the unit direction from O to P0; if they coincide, it is zero and P is O.
    /// </summary>
    static void ClosestCirclePoint(Vector2 O, float r, Vector2 P0, out Vector2 P, out Vector2 N) {
        N = (P0 - O).normalized;
        P = O + N * r;
    }

    /// <summary>
    /// The sign of P1 picks the top or bottom edge and the right or left edge. Each edge is set in
    /// by _tailBorder and shortened by _tailRadius, leaving the corners to the arcs. Max(0, …)
    /// keeps the edges from crossing the centre. Fails when P1 lies beyond a corner.
    /// </summary>
    bool GetBorderLinePoint(Vector2 P1, out Vector2 P, out Vector2 N) {
        var size = _background.TrueScaledSize;
        Vector2 bX = Vector2.right * Mathf.Max(0, size.x * 0.5f - _tailBorder.x - _tailRadius);
        Vector2 bY = Vector2.up * Mathf.Max(0, size.y * 0.5f - _tailBorder.y);
        Vector2 lX = Vector2.right * Mathf.Max(0, size.x * 0.5f - _tailBorder.x);
        Vector2 lY = Vector2.up * Mathf.Max(0, size.y * 0.5f - _tailBorder.y - _tailRadius);

        if(P1.x < 0) {
            lX = -lX;
        }

        if(P1.y < 0) {
            bY = -bY;
        }

        Vector2 P2 = bX + bY;
        Vector2 P3 = -bX + bY;
        Vector2 P4 = lX + lY;
        Vector2 P5 = lX - lY;

        if(ClosestLinePoint(P2, P3, P1, out P)) {
            N = Vector2.up;
            if(P1.y < 0) {
                N = -N;
            }
        } else if(ClosestLinePoint(P4, P5, P1, out P)) {
            N = Vector2.right;
            if(P1.x < 0) {
                N = -N;
            }
        } else {
            P = N = Vector2.zero;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Corner circles of radius _tailRadius are centred where the shortened edges end, in P1's
    /// quadrant, so the arcs join the straight edges.
    /// </summary>
    bool GetBorderCirclePoint(Vector2 P1, out Vector2 P, out Vector2 N) {
        var size = _background.TrueScaledSize;
        Vector2 X = Vector2.right * Mathf.Max(0, size.x * 0.5f - _tailBorder.x - _tailRadius);
        Vector2 Y = Vector2.up * Mathf.Max(0, size.y * 0.5f - _tailBorder.y - _tailRadius);
        
        Vector2 O;
        if(P1.x < 0) {
            if(P1.y < 0) { 
                O = -X -Y;
            } else {
                O = -X +Y;
            }
        } else if(P1.y < 0) {
            O = X - Y;
        } else {
            O = X + Y;
        }
        
        ClosestCirclePoint(O, _tailRadius, P1, out P, out N);
        
        return true;
    }


    void LateUpdate() {
        UpdateTail();
    }


}
