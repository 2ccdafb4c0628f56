/*
 * Ticking _start starts a lightning effect from this object to _target, and the effect is stopped
 * at once unless _continuous is set. A kept effect follows the target each frame until _stop is
 * ticked.
 */
using UnityEngine;

public class LightningTester : MonoBehaviour {
    [SerializeField]
    Transform _target;
    [SerializeField]
    Lightning _lightning;
    Lightning lightning;
    [SerializeField]
    bool _continuous, _start, _stop;

    void Update() {
        if (_start) {
            _start = false;
            lightning = LightningFactory.Instance.StartLightning(_lightning, transform.position, _target.position, 1f);
            if (!_continuous) {
                lightning.Stop();
                lightning = null;
            }
        }
        if (lightning != null) {
            lightning.SetTarget(_target.position);
            if (_stop) {
                _stop = false;
                lightning.Stop();
                lightning = null;
    }
        }
    }
}
