/*
 * Fires an array of RoomTriggers one after another, spread evenly over `_totalTime`, and can loop.
 * Each update works out which slot the timer was in before and after adding deltaTime, and fires
 * the trigger of the slot it just left.
 */
using UnityEngine;

public class TimedTriggerSequence : RoomObjectComponent, IBaseUpdateable, IUpdatable {
    [SerializeField]
    private RoomTrigger[] _triggers;
    [SerializeField]
    private float _totalTime = 1f;
    [SerializeField]
    private bool _refire = true;
    [SerializeField]
    private bool _loop = true;
    private float timer;
    void IUpdatable.UpdateObject() {
        var num = this.timer;
        // The slot index is floor(clamp01(timer / total) * count). For example, with 4 triggers
        // over 2 s, a timer of 0.6 falls in slot 1.
        int num2 = Mathf.FloorToInt(Mathf.Clamp01(num / this._totalTime) * this._triggers.Length);
        this.timer += Time.deltaTime;
        if (this.timer >= this._totalTime) {
            if (this._loop) {
                this.timer = 0f;
            } else {
                base.enabled = false;
            }
        }

        int num3 = Mathf.FloorToInt(Mathf.Clamp01(this.timer / this._totalTime) * this._triggers.Length);
        // A trigger fires when the timer leaves its slot, so with 4 triggers over 2 s trigger 0
        // fires at 0.5 s. On a loop wrap the new slot is 0, so the last trigger fires at the wrap.
        // Once the timer reaches the total, the clamp gives index Length, which the bound check
        // excludes.
        if (num2 != num3 && num2 < this._triggers.Length) {
            var roomTrigger = this._triggers[num2];
            if (roomTrigger != null) {
                // Unfiring first lets a trigger that is already fired fire again.
                if (this._refire) {
                    roomTrigger.Unfire();
                }

                roomTrigger.Fire();
            }
        }
    }


    protected override void DoActivate(LevelRoom room) {
        this.timer = 0f;
    }
}
