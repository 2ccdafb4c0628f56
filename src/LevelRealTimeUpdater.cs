/*
 * Advances one LevelTime timer by unscaled elapsed time, times _timeFactor, each time UpdateObject
 * runs.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Level/Environment/Level real time updater")]
public class LevelRealTimeUpdater : UpdateBehaviour, IUpdatable {
    [SerializeField]
    private LevelTime _time;
    [SerializeField]
    private string _timer;
    [SerializeField]
    private UpdatableLayer _updateLayer;
    [SerializeField]
    private float _timeFactor = 1.0f;

    void IUpdatable.UpdateObject() {
        float deltaTime = Time.unscaledDeltaTime;
        // The cap keeps one long frame from jumping the timer: 2 seconds unscaled with a maximum
        // of 0.33 and factor 1 adds only 0.33.
        _time.UpdateTime(_timer, _timeFactor * Mathf.Min(Time.maximumDeltaTime, deltaTime));
    }

    protected override UpdatableLayer GetUpdatableLayer() {
        return _updateLayer;
    }
}
