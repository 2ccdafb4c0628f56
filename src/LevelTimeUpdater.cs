/*
 * Advances one LevelTime timer by scaled frame time each time UpdateObject runs.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Level/Environment/Level time updater")]
public class LevelTimeUpdater : UpdateBehaviour, IUpdatable {
    [SerializeField]
    private LevelTime _time;
    [SerializeField]
    private string _timer;
    [SerializeField]
    private UpdatableLayer _updateLayer;
    [SerializeField]
    private float _hoursPerMinute = 1.0f;

    /// <summary>
    /// The timer gains _hoursPerMinute per 60 seconds of scaled time: with 1.0 and a 0.5 second
    /// frame it adds 1/120, about 0.0083.
    /// </summary>
    private readonly float timeFactor = 1/60.0f;

    void IUpdatable.UpdateObject() {
        _time.UpdateTime(_timer, _hoursPerMinute * timeFactor * Time.deltaTime);
    }

    protected override UpdatableLayer GetUpdatableLayer() {
        return _updateLayer;
    }
}
