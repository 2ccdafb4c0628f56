/*
 * Fires when a list of other triggers fire in the given order. On activation it subscribes once to
 * each distinct member's fire changes and resets the position. Each member fire either advances
 * the position or fails the sequence, which unfires every member. Reaching the end fires this
 * trigger, which can then fire all members; disabling it disables all members.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Ittle 2/Room/Triggers/Sequence Trigger")]
public class SequenceTrigger : RoomTrigger
{
	static bool IsFirst(RoomTrigger t, RoomTrigger[] seq, int index)
	{
		// True only for the first slot holding this trigger, so a trigger listed twice is visited
		// once.
		return System.Array.IndexOf(seq, t) == index;
	}
	
	protected override void DoPopulateHintList(List<RoomTrigger> triggers)
	{
		for (int i = _sequence.Length - 1; i >= 0; i--) {
			RoomTrigger t = _sequence[i];
			
			if (t != null && IsFirst(t, _sequence, i)) {
				t.PopulateHintList(triggers);
			}
		}
	}
	
	protected override void DoPopulateHintList(List<Transform> targets)
	{
		for (int i = _sequence.Length - 1; i >= 0; i--) {
			RoomTrigger t = _sequence[i];
			
			if (t != null && IsFirst(t, _sequence, i)) {
				t.PopulateHintList(targets);
			}
		}
	}
	
	void SequencePass()
	{
		Fire();
	}
	
	void SequenceFail()
	{
		currPos = 0;
		
		for (int i = _sequence.Length - 1; i >= 0; i--) {
			if (_sequence[i] != null) {
				_sequence[i].Unfire();
			}
		}
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();

		// With _resetOnEnable, enabling restarts progress and unfires every member.
		if (_resetOnEnable) {
			SequenceFail();
		}
	}
	
	protected override void OnFire()
	{
		if (_refireSequence) {
			for (int i = _sequence.Length - 1; i >= 0; i--) {
				if (_sequence[i] != null) {
					_sequence[i].Fire();
				}
			}
		}
	}
	
	protected override void OnDisableTrigger(bool fast)
	{
		for (int i = _sequence.Length - 1; i >= 0; i--) {
			if (_sequence[i] != null) {
				_sequence[i].DisableTrigger(fast);
			}
		}
	}
	
	void FireChanged(RoomTrigger trigger, bool value)
	{
		if (value) {
			// Only fire events count; unfire events are ignored, and a fire out of order fails the
			// sequence.
			if (currPos < _sequence.Length && trigger == _sequence[currPos]) {
				currPos++;
				
				if (currPos == _sequence.Length) {
					SequencePass();
				}
			} else {
				SequenceFail();
				
				// For a sequence A, B, C with A already done, firing A again resets and then
				// counts it as the first step, leaving the position at 1 instead of 0.
				if (_failToFirst && _sequence.Length > 0 && trigger == _sequence[0]) {
					currPos++;
				}
			}
		}
	}
	
	void RegEvents()
	{
		if (triggerFunc == null) {
			triggerFunc = FireChanged;
		}
		
		for (int i = _sequence.Length - 1; i >= 0; i--) {
			RoomTrigger t = _sequence[i];
			
			// Duplicate entries are subscribed once, so one fire event cannot advance the position
			// twice.
			if (t != null && !uniqueTrigs.Contains(t)) {
				uniqueTrigs.Add(t);
				t.OnFireChanged += triggerFunc;
			}
		}
	}
	
	void UnregEvents()
	{
		if (_sequence != null) {
			for (int i = uniqueTrigs.Count - 1; i >= 0; i--) {
				if (uniqueTrigs[i] != null) {
					uniqueTrigs[i].OnFireChanged -= triggerFunc;
				}
			}
			
			uniqueTrigs.Clear();
		}
	}

	protected override void DoActivate(LevelRoom room)
	{
		base.DoActivate(room);
		
		RegEvents();
		currPos = 0;
	}
	
	protected override void DoDeactivate(LevelRoom room)
	{
		UnregEvents();
		
		base.DoDeactivate(room);
	}

	[SerializeField]
	bool _refireSequence = true;
	
	[SerializeField]
	bool _resetOnEnable;
	
	[SerializeField]
	RoomTrigger[] _sequence;
	
	[SerializeField]
	bool _failToFirst = true;
	
	int currPos;
	
	RoomTrigger.BoolEventFunc triggerFunc;
	
	List<RoomTrigger> uniqueTrigs = new List<RoomTrigger>();
}
