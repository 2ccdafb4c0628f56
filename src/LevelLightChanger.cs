/*
 * Turns a named LevelTime timer's fraction of its wrap period into a light's rotation and colour.
 * Update reads the fraction and does nothing when it is unchanged. Otherwise it swings the light
 * between its starting local rotation and a fixed rotation that peaks at the half-way point, and
 * colours it from a gradient passed through any registered combiners. Other code adds combiners
 * with AddColorCombiner and ends them with Stop, after which the next colour pass drops them. Each
 * instance sits in a static list from Awake to OnDestroy so GetChangerByTag can find it.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Ittle 2/Level/Environment/Level light changer")]
public class LevelLightChanger : MonoBehaviour {
    public enum ColorCombineMode {
        Replace,
        Multiply,
        Add,
        Sub
    }

    [System.Serializable]
    public class ColorData {
        public AnimationCurve timeCurve;
        public Color color = Color.white;
    }

    /// <summary>
    /// Handle from AddColorCombiner: Value is the blend weight read on each colour pass, and once
    /// Stop is called CombineColors removes it from the list.
    /// </summary>
    public class ColorCombiner {
        Color color;
        public float Value { get; set; }
        ColorCombineMode mode;
        bool enabled;
        public bool Enabled { get { return enabled; } }

        public ColorCombiner(Color color, ColorCombineMode mode, float startValue) {
            this.color = color;
            Value = startValue;
            this.mode = mode;
            this.enabled = true;
        }

        public void Stop() {
            enabled = false;
        }

        public Color Combine(Color A) {
            return CombineColorFunc(A, color, Value, mode);
        }
    }

    private static List<LevelLightChanger> activeChangers =
        new List<LevelLightChanger>();

    /// <summary>
    /// Blends B into A with weight value. For example, Replace with 0.5 gives the midpoint,
    /// Multiply with 0 multiplies by white and leaves A unchanged, and Add or Sub shift A by B
    /// times value without clamping.
    /// </summary>
    private static Color CombineColorFunc(Color A, Color B, float value, ColorCombineMode mode) {
        switch (mode) {
            case ColorCombineMode.Replace:
                A = Color.Lerp(A, B, value);
                break;
            case ColorCombineMode.Multiply:
                A *= Color.Lerp(Color.white, B, value);
                break;
            case ColorCombineMode.Add:
                A += B * value;
                break;
            case ColorCombineMode.Sub:
                A -= B * value;
                break;
        }

        return A;
    }

    public ColorCombiner AddColorCombiner(Color color, ColorCombineMode mode,
        float startValue) {

        ColorCombiner result = new ColorCombiner(color, mode, startValue);
        colorCombiners.Add(result);
        return result;
    }

    [SerializeField]
    private LevelTime _levelTime;
    [SerializeField]
    private string _timer;
    [SerializeField]
    private Light _light;
    [SerializeField]
    private string _changerTag;
    [SerializeField]
    private LevelLightData _sharedData;
    [SerializeField]
    private Gradient _gradient;
    [SerializeField]
    private Vector3 _maxRotation = Vector3.zero;

    private Quaternion startRot, maxRot;
    private float oldTimeValue;

    private List<ColorCombiner> colorCombiners =
        new List<ColorCombiner>();

    void Awake() {
        activeChangers.Add(this);
        startRot = _light.transform.localRotation;
        maxRot = Quaternion.Euler(_maxRotation);
    }

    void OnDestroy() {
        activeChangers.Remove(this);
    }

    private string Timer {
        get {
            if (!string.IsNullOrEmpty(_timer)) {
                return _timer;
            }

            if ((_sharedData != null) && !string.IsNullOrEmpty(_sharedData.Timer)) {
                return _sharedData.Timer;
            }

            return "currTime";
        }
    }

    private float CurrTime {
        get {
            return _levelTime.GetTimePercent(Timer);
        }
    }

    private Gradient GetGradient() {
        if (_sharedData != null) {
            return _sharedData.Gradient;
        }
        return _gradient;
    }

    private static Color CombineColors(Color baseColor,
        List<ColorCombiner> combiners) {

        // Walks from newest to oldest, so the last added combiner is applied first, and the
        // backward loop lets stopped ones be removed without skipping any.
        for (int i = combiners.Count - 1; i >= 0; --i) {
            if (combiners[i].Enabled) {
                baseColor = combiners[i].Combine(baseColor);
            }
            else {
                combiners.RemoveAt(i);
            }
        }

        return baseColor;
    }

    void Update() {
        float currTime = CurrTime;

        // Exact comparison with the last value seen. Since oldTimeValue starts at 0, a timer
        // sitting at 0 leaves the light untouched, and combiner Value changes appear only once the
        // timer moves.
        if (oldTimeValue == currTime) {
            return;
        }
        oldTimeValue = currTime;

        // Peaks at the half-way point: currTime 0 or 1 gives 0 and keeps startRot, 0.25 gives
        // SmoothStep of 0.5, which is 0.5, and 0.5 gives 1, so maxRot.
        float lerpFactor = Mathf.SmoothStep(0f, 1f, 1 - Mathf.Abs(currTime - 0.5f) * 2);
        _light.transform.localRotation = Quaternion.Slerp(startRot, maxRot,
            lerpFactor);

        Gradient gradient = GetGradient();
        if (gradient != null) {
            _light.color = CombineColors(gradient.Evaluate(currTime), colorCombiners);
        }
    }

    /// <summary>
    /// Searches newest-registered first, so with duplicate tags the latest instance to wake wins;
    /// returns null when none match.
    /// </summary>
    public static LevelLightChanger GetChangerByTag(string tag) {
        for (int i = activeChangers.Count - 1; i >= 0; i--) {
            if (activeChangers[i]._changerTag == tag) {
                return activeChangers[i];
            }
        }

        return null;
    }
}
