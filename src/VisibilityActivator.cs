/*
 * Enables or disables a list of behaviours as this object's position becomes visible or hidden to
 * a named camera within `_dist`. A CameraVisibility tracker is registered in OnEnable and stopped
 * in OnDisable. With `_disableOnVisible`, the first visible callback switches this component off,
 * which stops tracking and leaves the listed behaviours enabled.
 */
using UnityEngine;

public class VisibilityActivator : MonoBehaviour {
    [SerializeField]
    private string _camera = "Main Camera";
    [SerializeField]
    private float _dist = 3f;
    [SerializeField]
    private MonoBehaviour[] _compsToShow;
    [SerializeField]
    private bool _disableOnVisible;
    private CameraVisibility.Tag visTag;
    private void OnEnable() {
        // The position is passed as a value when the component is enabled.
        this.visTag = CameraVisibility.RegVisiblityTracker(this._camera, base.transform.position, this._dist, new CameraVisibility.VisibilityFunc(this.GotVisible));
    }


    private void OnDisable() {
        if (this.visTag != null) {
            this.visTag.Stop();
        }
    }


    private void SetVisible(bool visible) {
        for (int i = this._compsToShow.Length - 1; i >= 0; i--) {
            MonoBehaviour monoBehaviour = this._compsToShow[i];
            if (monoBehaviour != null) {
                monoBehaviour.enabled = visible;
            }
        }
    }


    private void GotVisible(Camera cam, bool visible) {
        this.SetVisible(visible);
        if (visible && this._disableOnVisible) {
            base.enabled = false;
        }
    }
}
