/*
 * Condition that passes when the named entity's Killable max HP falls in the configured range.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Level/Level event conditions/Level event cond ent health")]
public class LevelEventCondEntHealth : LevelEventCondition
{
	[SerializeField] private string _entName;
	[SerializeField] private Range _maxHpRange;

	protected override bool DoCheck()
	{
		Entity target = EntityTag.GetEntityByName(_entName);
		if (target != null)
		{
			Killable k = target.GetEntityComponent<Killable>();
			if (k != null)
				return k.MaxHp >= _maxHpRange.min && (_maxHpRange.max <= _maxHpRange.min || k.MaxHp <= _maxHpRange.max);
		}
		// A missing entity or Killable fails the check.
		return false;
	}
}
