/*
 * Applies _targetFps as the application's target frame rate with vSync off, reapplies it whenever
 * the field changes, and restores the starting rate on destroy.
 */
using UnityEngine;

public class FPSTester : MonoBehaviour {
    int oldFps, startFps;
    [SerializeField]
    int _targetFps = 60;
    // Use this for initialization
    void Start () {
        startFps = Application.targetFrameRate;
        oldFps = Application.targetFrameRate = _targetFps;
        QualitySettings.vSyncCount = 0;
    }

    void OnDestroy() {
        // A starting rate of zero is left unrestored.
        if (startFps != 0) {
            Application.targetFrameRate = startFps;
        }
    }

    // Update is called once per frame
    void Update () {
        if (oldFps != _targetFps) {
            oldFps = _targetFps;
            Application.targetFrameRate = _targetFps;
        }
    }
}
