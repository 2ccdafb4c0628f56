/*
 * Clears every listed status from the receiving entity when applied. Entities without a statusable
 * component are left unchanged.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Item/Comps/Status clearing item")]
public class StatusClearingItem : ItemComponent {
	[SerializeField]
	StatusType[] _statuses;

	protected override void DoApply (Entity toEntity, bool fast) {
		EntityStatusable stable = toEntity.GetEntityComponent<EntityStatusable> ();
		if (stable != null) {
			for (int i = _statuses.Length - 1; i >= 0; --i) {
				stable.ClearStatus (_statuses [i]);
			}
		}
	}
}
