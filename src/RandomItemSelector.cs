/*
 * Picks one configured item at random, weighted by chance, and passes it to SelectItem.
 */
using UnityEngine;

public class RandomItemSelector : ItemBase
{
	[System.Serializable]
	public class PerItem
	{
		public ItemBase item;
		public float chance = 1f;
	}

	[SerializeField] private PerItem[] _items;

	private ItemBase GetItem()
	{
		float totalChance = 0f;
		for (int i = 0; i < _items.Length; i++)
			totalChance += _items[i].chance;

		// Weighted pick, e.g. with chances 1 and 3, a roll of 2.5 out of 4 passes the running
		// total 1 and stops at 4, choosing the second item.
		float randomChance = Random.value * totalChance;

		totalChance = 0f;
		for (int i = 0; i < _items.Length; i++)
		{
			totalChance += _items[i].chance;
			if (totalChance >= randomChance)
				return _items[i].item;
		}
		return _items[0].item;
	}

	protected override Item DoSelectItem(Entity forEnt, ItemBase prefab)
	{
		return SelectItem(forEnt, GetItem());
	}
}
