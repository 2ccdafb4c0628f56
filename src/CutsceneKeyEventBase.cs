/*
 * Base for frame-driven cutscene keys; AbsFrame chooses absolute or parent-relative frame numbers.
 */
using UnityEngine;

abstract public class CutsceneKeyEventBase : MonoBehaviour {
    [SerializeField]
    bool _absFrame;

    public bool AbsFrame {
        get {
            return _absFrame;
        }
    }

    abstract public void UpdateFrame(int frame);
}
