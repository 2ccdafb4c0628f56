/*
 * Condition that passes while the named level timer reads within the interval, both ends
 * inclusive.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Level/Level event conditions/Level event cond level time")]
public class LevelEventCondLevelTime : LevelEventCondition
{
	[SerializeField] private Range _timeInterval;
	[SerializeField] private string _timer;

	protected override bool DoCheck()
	{
		LevelTime lt = LevelTime.Instance;
		if (lt != null)
		{
			float time = lt.GetTime(_timer);
			return time >= _timeInterval.min && time <= _timeInterval.max;
		}
		// With no LevelTime instance the condition passes.
		return true;
	}
}
