/*
 * Collects competing requests to change the base music layer during a frame and plays the winner
 * on the next update. Trigger collisions and ChangeMusicBase.GetBaseMusic each offer a song with a
 * priority. A request replaces the pending one only when its priority is at least the current
 * Priority.
 */
using UnityEngine;

public class ChangeMusicObject : EntityComponent, IBaseUpdateable, IUpdatable {
    [SerializeField] private MusicLayer _baseLayer;

    /// <summary>
    /// Plays the song stored since the previous update, unless it is already current, and clears
    /// it. It then resets Priority to 0 and takes the base music, if any, as the next pending
    /// request.
    /// </summary>
    void IUpdatable.UpdateObject() {
        if(song != null) {
            MusicSelector sel = MusicSelector.Instance;
            if(sel.CurrentSong(_baseLayer) != song) {
                sel.PlaySong(_baseLayer, song, fadeTime);
            }
            song = null;
        }
        Priority = 0;

        float newFadeTime;
        MusicSong newSong;
        if(ChangeMusicBase.GetBaseMusic(out newSong, out newFadeTime, out int prio)) {
            Priority = prio;
            song = newSong;
            fadeTime = newFadeTime;
        }
    }

    public float Priority { get; private set; }

    protected override void DoEnable(Entity owner) {
        RoomSwitchable roomSwitchable = owner.GetEntityComponent<RoomSwitchable>();
        if(roomSwitchable != null) {
            roomSwitchable.RegisterLevelTransitionDisable(this);
        }
    }

    protected override void DoActivate() {
        enabled = true;
    }

    protected override void DoDeactivate() {}

    public void OnTriggerCollision(MusicSong song, float fadeTime, int prio) {
        // With equal priority the later caller wins.
        if(prio >= Priority) {
            this.song = song;
            this.fadeTime = fadeTime;
            this.Priority = prio;
        }
    }

    private MusicSong song = null;
    private float fadeTime = 0f;
}
