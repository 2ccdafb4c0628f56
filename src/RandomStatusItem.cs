/*
 * Adds one status picked at random from the list to the receiving entity. Integer Random.Range
 * excludes the upper bound, so every index can be chosen. Entities without a statusable component
 * are unaffected.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Item/Comps/Random status item")]
public class RandomStatusItem : ItemComponent {
	[SerializeField]
	StatusType[] _statuses;

	protected override void DoApply (Entity toEntity, bool fast) {
		EntityStatusable stable = toEntity.GetEntityComponent<EntityStatusable> ();
		if (stable != null) {
			StatusType type = _statuses[Random.Range(0, _statuses.Length)];
			stable.AddStatusType (type);
		}
	}
}
