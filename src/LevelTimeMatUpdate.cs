/*
 * Base for components that drive a shared material from a LevelTime timer. Each frame, Update
 * reads the named timer's fraction of its wrap period and passes it to the subclass's DoUpdate. It
 * skips frames without a material interface or timer.
 */
using UnityEngine;

public abstract class LevelTimeMatUpdate : MonoBehaviour {
    [SerializeField]
    private LevelTime _timer;
    [SerializeField]
    private string _timerName = "currTime";
    [SerializeField]
    private SharedMaterialInterface _matInterface;

    protected abstract void DoUpdate(SharedMaterialInterface material, float mu);

    /// <summary>
    /// Falls back to LevelTime.Instance and keeps the result in _timer.
    /// </summary>
    private LevelTime Timer {
        get {
            if (_timer == null) {
                _timer = LevelTime.Instance;
            }
            return _timer;
        }
    }

    void Update() {
        LevelTime timer = Timer;
        if (_matInterface != null && timer != null) {
            float mu = timer.GetTimePercent(_timerName);
            DoUpdate(_matInterface, mu);
        }
    }
}
