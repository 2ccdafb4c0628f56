/*
 * Sets a named camera's background colour every frame from a gradient sampled at a LevelTime
 * timer's fraction of its wrap period. The camera is looked up by name until found, and without an
 * assigned LevelTime it falls back to LevelTime.Instance.
 */
using UnityEngine;

public class LevelTimeBgcolorUpdate : MonoBehaviour {
    [SerializeField]
    private LevelTime _timer;
    [SerializeField]
    private string _timerName = "currTime";
    [SerializeField]
    private string _cameraName = "Main Camera";
    [SerializeField]
    private Gradient _gradient;

    private Camera cam;

    private LevelTime Timer {
        get {
            if (_timer == null) {
                _timer = LevelTime.Instance;
            }
            return _timer;
        }
    }

    void Update() {
        if (cam == null) {
            cam = TransformUtility.GetCameraByName(_cameraName);
        }

        if (cam != null) {
            LevelTime timer = Timer;
            if (timer != null) {
                cam.backgroundColor = _gradient.Evaluate(timer.GetTimePercent(
                    _timerName));
            }
        }
    }
}
