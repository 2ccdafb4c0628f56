/*
 * Activates its GameObject only during frames from _start up to but not including _end, and passes
 * each frame to its children within that window. Each child receives either the absolute frame or
 * the frame relative to _start, depending on its AbsFrame flag. Outside the window the object is
 * deactivated and the children are not updated.
 */
using UnityEngine;

public class CursceneKeyEvent : CutsceneKeyEventBase {
    [SerializeField]
    int _start;
    [SerializeField]
    int _end;
    [SerializeField]
    CutsceneKeyEventBase[] _children;

    override public void UpdateFrame(int frame) {
        if(frame >= _start && frame < _end) {
            if(!gameObject.activeInHierarchy) {
                gameObject.SetActive(true);
            }
            // For example, with _start=100, frame 130 gives local frame 30.
            var localFrame = frame - _start;
            for(int i = 0; i < _children.Length; i++) {
                var child = _children[i];
                if(child != null) {
                    var numFrame = child.AbsFrame ? frame : localFrame;
                    child.UpdateFrame(numFrame);
                }
            }
        } else {
            if(gameObject.activeInHierarchy) {
                gameObject.SetActive(false);
            }
        }
    }
}
