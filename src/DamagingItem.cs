/*
 * Hits the receiving entity with the configured damage. The hit is built from this object's
 * position and facing and passes the owning item. Entities with no Hittable in their hierarchy are
 * left alone.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Item/Comps/Damaging item")]
public class DamagingItem : ItemComponent {
	[SerializeField]
	HitData.BaseDamage _damage;

	protected override void DoApply (Entity toEntity, bool fast) {
		var hit = toEntity.GetComponentInChildren<Hittable> ();
		if (hit != null) {
			HitData hitData = new HitData (transform.position, transform.forward, Owner, _damage);
			hit.DoHit (hitData);
		}
	}
}
