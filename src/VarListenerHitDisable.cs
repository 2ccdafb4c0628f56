using UnityEngine;

/// <summary>
/// Var listener that disables hits on the owner's hittable component.
/// </summary>
[AddComponentMenu("Ittle 2/Entity/Var listeners/Var listener hit disable")]
public class VarListenerHitDisable : EntityVarListener {
	private HittableObjectData.DisableTag	disableHit;
	private EntityHittable hittable;

	EntityHittable Hittable {
		get {
			// Cached after the first lookup. If the owner has no hittable, the lookup is repeated
			// on each access.
			if (hittable == null)
				hittable = owner.GetEntityComponent<EntityHittable>();
			return hittable;
		}
	}

	/// <summary>
	/// Overrideable function that updates the state of a variable.
	/// </summary>
	/// <param name="ent">The variable owner.</param>
	/// <param name="name">Variable name.</param>
	/// <param name="match">The new state of the variable.</param>
	protected override void MatchUpdate(Entity ent, string name, bool match) {
		if (match) {
			// At most one tag is held, so repeated true updates push no extra tags. Freeing and
			// clearing it lets a later true push a fresh one.
			if (disableHit == null) {
				EntityHittable	hit = Hittable;
				if (hit != null)
					disableHit = hit.PushDisableTag();
			}
		} else {
			if (disableHit != null) {
				disableHit.Free();
				disableHit = null;
			}
		}
	}
}
