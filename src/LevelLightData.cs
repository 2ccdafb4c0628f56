/*
 * Asset holding a gradient and timer name that light changers can share instead of their own
 * settings.
 */
using UnityEngine;

[PersistentScriptableObject]
public class LevelLightData : ScriptableObject {
    [SerializeField]
    private Gradient _gradient;
    [SerializeField]
    private string _timer;

    public Gradient Gradient {
        get { return _gradient; }
    }

    public string Timer {
        get { return _timer; }
    }
}
