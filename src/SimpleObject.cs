/*
 * Passes activation and deactivation on to a child RoomObject found in Awake. When there is no
 * RoomObject, deactivating just hides the GameObject.
 */
using UnityEngine;

public class SimpleObject : MonoBehaviour {
    private RoomObject ro;
    private void Awake() {
        this.ro = base.GetComponentInChildren<RoomObject>();
    }


    public void Activate(LevelRoom room, bool spawned) {
        if (this.ro != null) {
            this.ro.ActivateObject();
            this.ro.SetRoom(room, spawned);
            // Activate is called directly only when there is no room or the room is inactive.
            if (room == null || !room.IsActive) {
                this.ro.Activate();
            }
        }
    }


    public void Deactivate() {
        if (this.ro != null) {
            this.ro.DeactivateObject();
        } else {
            base.gameObject.SetActive(false);
        }
    }
}
