/*
 * Base for behaviours attached to an item. Enable stores the owning item before DoEnable runs, so
 * Owner is available there. Activate and Deactivate set the enabled flag before calling their
 * hooks, and Apply forwards to the subclass effect.
 */
using UnityEngine;

public abstract class ItemComponent : MonoBehaviour {
	private Item owner;
	protected Item Owner {
		get {
			return owner;
		}
	}

	public void Apply (Entity toEntity, bool fast) {
		DoApply (toEntity, fast);
	}
	protected abstract void DoApply (Entity toEntity, bool fast);

	public void Enable (Item forItem) {
		owner = forItem;
		DoEnable (forItem);
	}
	protected virtual void DoEnable (Item forItem) {}

	public void Activate () {
		enabled = true;
		DoActivate ();
	}
	protected virtual void DoActivate() {
	}

	public void Deactivate () {
		enabled = false;
		DoDeactivate ();
	}
	protected virtual void DoDeactivate () {
	}
}
