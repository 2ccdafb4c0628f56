/*
 * Fires a RoomTrigger when a tracked point becomes visible to a named camera, or becomes hidden
 * when `_fireOnHide` is set. Tracking starts on room activation only if the trigger is unfired,
 * not disabled and in an active hierarchy. Firing, disabling, room deactivation and OnDisable stop
 * tracking; unfiring restarts it.
 */
using UnityEngine;

public class VisibilityTrigger : RoomTrigger {
    [SerializeField]
    private string _camera = "Main Camera";
    [SerializeField]
    private float _dist = 3f;
    [SerializeField]
    private bool _fireOnHide;
    private CameraVisibility.Tag visTag;
    protected override void DoActivate(LevelRoom room) {
        base.DoActivate(room);
        if (!base.IsFired && !base.IsDisabled && base.gameObject.activeInHierarchy) {
            this.RestartTrack();
        }
    }


    protected override void DoDeactivate(LevelRoom room) {
        this.StopTrack();
        base.DoDeactivate(room);
    }


    protected override void OnDisable() {
        this.StopTrack();
        base.OnDisable();
    }


    private void RestartTrack() {
        // Any old tag is stopped before a new one is registered, so at most one tracker is live.
        if (this.visTag != null) {
            this.visTag.Stop();
        }

        this.visTag = CameraVisibility.RegVisiblityTracker(this._camera, base.transform.position, this._dist, new CameraVisibility.VisibilityFunc(this.GotVisible));
    }


    private void StopTrack() {
        if (this.visTag != null) {
            this.visTag.Stop();
            // Clearing the reference means a later StopTrack does not call Stop on the same tag
            // again.
            this.visTag = null;
        }
    }


    protected override void OnFire() {
        this.StopTrack();
    }


    protected override void OnUnfire() {
        this.RestartTrack();
    }


    protected override void OnDisableTrigger(bool fast) {
        this.StopTrack();
    }


    private void GotVisible(Camera cam, bool visible) {
        // The trigger fires on visible when `_fireOnHide` is false, and on hidden when it is true.
        if (visible ^ this._fireOnHide) {
            this.Fire();
        }
    }
}
