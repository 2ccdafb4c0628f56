/*
 * Ticking _update stops any held mouse listener and requests a new one from _input at priority
 * _prio. Whatever listener is still held is stopped on destroy.
 */
using UnityEngine;

public class InputPrioTester : MonoBehaviour {
    [SerializeField]
    int _prio = 0;
    [SerializeField]
    bool _update = false;
    [SerializeField]
    MappedInput _input;
    MappedInput.MouseListener listener;

	void Update () {
		if (_update) {
            _update = false;
            if (_input == null) {
                return;
            }
            if (listener != null) {
                listener.Stop();
            }
            listener = _input.GetMouseListener(_prio);
        }
	}

    void OnDestroy() {
        if (listener != null) {
            listener.Stop();
        }
    }
}
