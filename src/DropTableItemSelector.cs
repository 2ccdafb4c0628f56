/*
 * Chooses an item by advancing a drop table with the entity's drop context, or uses a fixed
 * fallback when no entity is given. The result goes back through SelectItem, so selectors can
 * chain.
 */
using UnityEngine;

public class DropTableItemSelector : ItemBase {
	[SerializeField]
	DropTable _table;
	[SerializeField]
	bool _forceDrop;
	[SerializeField]
	ItemBase _fallback;

	protected override Item DoSelectItem(Entity forEnt, ItemBase prefab) {
		if (forEnt != null) {
			return SelectItem (forEnt, EntityDroppable.AdvanceDropTable (_table, forEnt.DropContext, _forceDrop));
		} else {
			return SelectItem (forEnt, _fallback);
		}
	}
}
