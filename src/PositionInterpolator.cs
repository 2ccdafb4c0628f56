/*
 * Moves a transform between two points, with linear or eased progress. Progress comes either from
 * a timer in Update or from explicit calls to Interpolate.
 */
using UnityEngine;

public class PositionInterpolator : MonoBehaviour {
    public enum Mode {
        Linear,
        Smooth,
        Smoother,
    }

    [SerializeField]
    private Mode mode = Mode.Linear;

    [SerializeField]
    private Transform _target;
    private Vector3 start;
    private Vector3 end;
    private float timer;
    private float timeScale;

    void Awake() {
        if(_target == null) {
            _target = transform;
        }

        enabled = false;
    }

    /// <summary>
    /// Computes 6x^5 - 15x^4 + 10x^3; at 0.25 it gives about 0.104, against SmoothStep's 0.156.
    /// </summary>
    static float smootherstep(float edge0, float edge1, float x) {
        // Scale x to the edge0..edge1 range
        x = (x - edge0)/(edge1 - edge0);

        // Evaluate polynomial
        return x*x*x*(x*(x*6 - 15) + 10);
    }


    public void Interpolate(float t) {
        if(mode == Mode.Smooth) {
            t = Mathf.SmoothStep(0, 1, t);
        } else if(mode == Mode.Smoother) {
            t = smootherstep(0, 1, t);
        }
        _target.position = start + (end-start) * t;
    }

    /// <summary>
    /// Sets the endpoints only and stops any timed run, leaving progress to Interpolate calls.
    /// </summary>
    public void StartInterpolation(Vector3 from, Vector3 to) {
        start = from;
        end = to;
        enabled = false;
    }

    public void StartInterpolation(Vector3 from, Vector3 to, float time) {
        start = from;
        end = to;
        timer = time;
        timeScale = 1.0f / time;

        enabled = true;
    }

    void Update() {
        timer -= Time.deltaTime;
        // Example: with time 2 and 0.5 s elapsed, timer is 1.5, so t = 0.25. The final frame
        // reaches t = 1 before disabling.
        float t = 1 - Mathf.Max(0, timer * timeScale);

        Interpolate(t);

        if(timer <= 0) {
            enabled = false;
        }
    }
}
