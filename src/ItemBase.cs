/*
 * Base for item selectors. SelectItem returns null for a missing selector and otherwise lets the
 * selector resolve itself, passing itself as the prefab.
 */
using UnityEngine;

public abstract class ItemBase : MonoBehaviour {
	public static Item SelectItem(Entity forEnt, ItemBase item) {
		if (item == null) {
			return null;
		}
		return item.DoSelectItem (forEnt, item);
	}

	protected abstract Item DoSelectItem (Entity forEnt, ItemBase prefab);
}
