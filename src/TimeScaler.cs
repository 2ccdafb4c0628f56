using UnityEngine;

/// <summary>
/// Controls the game's time scale. Must first activate it via instantiating it.
/// Reminder that this is only called during a frame update and not fixed update (doh!)
/// </summary>
public class TimeScaler : MonoBehaviour {
    private float timer = 0;
    private float startTime = 0;
    private float startScale = 1;
    private int prioLevel = 0;
    private AnimationCurve scaleCurve = null;

    private void Awake() {
        // Stays disabled until StartScale so Update leaves timeScale alone.
        enabled = false;
    }

    private void OnDestroy() {
        //Restore timeScale
        Time.timeScale = 1;
    }

    private void Update() {
        // deltaTime divided by timeScale is unscaled time, so the duration counts real seconds.
        // StartScale keeps the scale at least 0.01.
        timer -= Time.deltaTime / Time.timeScale;

        float val = timer / startTime;

        float times;

        if (scaleCurve != null) {
            times = scaleCurve.Evaluate(1 - val);
        } else {
            times = 1 - val;
            // val goes from 1 to 0, and times = 1 - (1 - val)^2. Halfway (val 0.5) gives 0.75.
            times = 1 - (times * times);
        }

        // times 1 gives startScale and times 0 gives normal speed. For example start 0.2 with
        // times 0.75 gives 0.4.
        Time.timeScale = times * startScale + (1 - times);

        if (timer <= 0) {
            Time.timeScale = 1;
            enabled = false;
        }
    }

    /// <summary>
    /// Starts the scale, changing timescale to the set amount for that time
    /// </summary>
    /// <param name="scale">Absolute scale of time</param>
    /// <param name="time">Seconds this will take. This is actual scaled time which is fun!</param>
    /// <param name="prio">Priority level. This lets different TimeScaler s have control as needed. 0 is default, higher shows higher priority.</param>
    public void StartScale(float scale, float time, int prio, AnimationCurve curve = null) {
        // A lower-priority request is ignored while one runs. Equal or higher priority replaces
        // it.
        if (enabled && prioLevel > prio) {
            return;
        }

        enabled = true;
        prioLevel = prio;
        timer = startTime = time;
        Time.timeScale = startScale = Mathf.Max(0.01f, scale);
        scaleCurve = curve;
    }

    private static TimeScaler instance = null;

    public static TimeScaler Instance {
        get {
            if (instance == null) {
                instance = SystemRoot.FindOrMakeSystemObject<TimeScaler>("TimeScaler", false);
            }

            return instance;
        }
    }
}
