/*
 * Inhibits firing based on whether a named level timer lies strictly inside a range, using the
 * shared LevelTime instance when none is assigned.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Triggers/Inhibitors/Level Time Inhibitor")]
public class LevelTimeInhibitor : RoomTriggerInhibitor
{
	bool TimeInRange(float time)
	{
		// Both ends are exclusive: a range of 5 to 10 rejects exactly 5 and 10.
		return time > _timeRange.min && time < _timeRange.max;
	}

	protected override bool DoInhibitFire(RoomTrigger trigger)
	{
		if (_time == null) {
			_time = LevelTime.Instance;
		}
		
		if (_time != null) {
			return TimeInRange(_time.GetTime(_timer)) ^ _inverse;
		}
		// Without any level time, firing is never inhibited.
		return false;
	}
	
	[SerializeField]
	LevelTime _time;

	[SerializeField]
	Range _timeRange;
	
	[SerializeField]
	bool _inverse;
	
	[SerializeField]
	string _timer = "currTime";
}
