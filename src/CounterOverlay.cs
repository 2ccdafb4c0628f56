/*
 * Shows an integer count and, when configured, hides itself at zero or below. It scales a
 * transform by one factor per power of ten, so longer numbers can be drawn larger or smaller.
 */
using UnityEngine;

public class CounterOverlay : OverlayWindow, ICounterOverlay {
    [SerializeField] private BetterTextMesh _text;
    [SerializeField] private bool _hideIfZero = true;
    [SerializeField] private Transform _scaleRoot;
    [SerializeField] private float _scalePerTen = 1;

    private Vector3 savedBaseScale;
    private bool gotScale = false;

    /// <summary>
    /// Captured on first use so every scaling starts from the original scale, not from a previous
    /// result.
    /// </summary>
    private Vector3 BaseScale {
        get {
            if(!gotScale) {
                gotScale = true;
                savedBaseScale = _scaleRoot.localScale;
            }
            return savedBaseScale;
        }
    }


    public void SetValue(int value) {
        _text.Text = value.ToString();
        if(_hideIfZero && value <= 0)
            gameObject.SetActive(false);
        else if(!gameObject.activeSelf)
            gameObject.SetActive(true);
        if(_scaleRoot != null && gameObject.activeSelf) {
            // Example: 250 gives log10 ≈ 2.4, floored to 2, so the scale is BaseScale *
            // _scalePerTen². Values below 1 are clamped to 1, giving a factor of 1.
            float mult = Mathf.Floor(Mathf.Log10(Mathf.Max(value, 1)));
            _scaleRoot.transform.localScale = BaseScale * Mathf.Pow(_scalePerTen, mult);
        }
    }
}
