/*
 * Unfires a RoomTrigger a fixed `_time` after it fires. DoEnable subscribes to the trigger's
 * fire-change event and leaves the component disabled. A fire resets the countdown and enables the
 * component, and an unfire disables it. When the countdown reaches zero, UpdateObject disables the
 * component and unfires the trigger.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Triggers/Timed resetter")]
public class TimedTriggerReset : RoomObjectComponent, IBaseUpdateable, IUpdatable {
    [SerializeField]
    private RoomTrigger _trigger;
    [SerializeField]
    private float _time = 1f;
    private float timer;
    void IUpdatable.UpdateObject() {
        this.timer -= Time.deltaTime;
        if (this.timer <= 0f) {
            // The component is disabled before Unfire is called, so one fire leads to one reset.
            base.enabled = false;
            if (this._trigger != null) {
                this._trigger.Unfire();
            }
        }
    }

    private void OnFire(RoomTrigger trigger, bool fire) {
        if (fire) {
            this.timer = this._time;
            base.enabled = true;
        } else {
            base.enabled = false;
        }
    }


    protected override void DoEnable(RoomObject owner) {
        if (this._trigger != null) {
            // The component stays idle until the trigger fires.
            base.enabled = false;
            this._trigger.OnFireChanged += new RoomTrigger.BoolEventFunc(this.OnFire);
        }
    }


    private void OnDestroy() {
        if (this._trigger != null) {
            this._trigger.OnFireChanged -= new RoomTrigger.BoolEventFunc(this.OnFire);
        }
    }


    protected override void DoActivate(LevelRoom room) {
        // Activating a room cancels any pending countdown.
        base.enabled = false;
    }
}
