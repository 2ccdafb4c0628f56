/*
 * Pushes a fixed stat value when its room event activates or fires normally, skipping fast fires.
 * In play mode it destroys itself if the stat listener is inactive, so base setup runs only where
 * stats are recorded.
 */
using UnityEngine;

public class GameStatRoomEventObserver : RoomEventObserver {
	[SerializeField]
	private GameStatId _stat;

	[SerializeField]
	private int _value;

	private void DoSend(){
		GameStatListener.Instance.PushStat (_stat, new GameStatListener.StatData (_value));
	}

	protected override void Awake () {
		if (Application.isPlaying) {
			if (GameStatListener.Instance.IsActive) {
				base.Awake ();
			} else {
				Destroy (this);
			}
		} else {
			base.Awake ();
		}
	}

	protected override void OnActivate (bool activate) {
		if (activate) {
			DoSend ();
		}
	}

	protected override void OnFire (bool fast) {
		if (!fast) {
			DoSend ();
		}
	}
}
