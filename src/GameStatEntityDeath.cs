/*
 * Pushes a fixed stat value when the owning entity dies. It subscribes on activation only while
 * the stat listener is active. The regged flag makes deactivation unsubscribe only what was
 * subscribed.
 */
using UnityEngine;

public class GameStatEntityDeath : EntityComponent {
	[SerializeField]
	private GameStatId _stat;

	[SerializeField]
	private int _value = 1;

	private bool regged = false;

	private void EntityDied(Entity ent) {
		GameStatListener.Instance.PushStat (_stat, new GameStatListener.StatData (_value));
	}

	protected override void DoActivate () {
		if (GameStatListener.Instance.IsActive) {
			owner.LocalEvents.DeathListener += EntityDied;
			regged = true;
		}
	}

	protected override void DoDeactivate () {
		if (regged) {
			regged = false;
			owner.LocalEvents.DeathListener -= EntityDied;
		}
	}
}
