/*
 * Relays events to _realObservers after _time seconds. Each activation or non-fast fire queues a
 * CountData that holds the call to make, its value and a timer. While anything is queued the
 * component stays enabled, and UpdateObject counts each timer down by frame time. An expired timer
 * is removed and its call forwarded to every target, along with this observer's triggerer. A fast
 * fire clears the queue and forwards at once, and resets are forwarded immediately.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fires events after a delay, taking in account dilated time.
/// </summary>
[AddComponentMenu("Ittle 2/Room/Event observers/Delay observer")]
public class DelayedEventObserver : RoomEventObserver, IUpdatable
{
// Structures

	private delegate void PerObserverFunc(RoomEventObserver observer, bool value);

	private struct CountData
	{
		public PerObserverFunc func;
		public bool value;
		public float timer;

		public CountData(PerObserverFunc func, bool value, float timer)
		{
			this.func = func;
			this.value = value;
			this.timer = timer;
		}
	}

// Exposed Member Fields

	[SerializeField] RoomEventObserver[] _realObservers;
	[SerializeField] float _time;
	[SerializeField] bool _stopOnDisable;

// Member Fields

	private List<CountData> counts = new List<CountData>();

// IBaseUpdateable Methods

	void IUpdatable.UpdateObject()
	{
		for (int i = counts.Count - 1; i >= 0; i--)
		{
			//perhaps something inside the StartCountdown() call stack changed
			// the list, if so, break this updating loop
			if (i >= counts.Count)
				break;

			CountData count = counts[i];
			// CountData is a struct, so the decremented copy must be written back into the list
			// below or the timer would never advance.
			count.timer -= Time.deltaTime;

			if (count.timer <= 0)
			{
				// The entry is removed before forwarding, so a countdown that the targets queue
				// during FireNext is kept. The component is also disabled first so StartCountdown
				// can re-enable it.
				counts.RemoveAt(i);

				//disable on last count
				if (counts.Count == 0)
					enabled = false;

				FireNext(count.func, count.value);
			}
			else counts[i] = count;
		}
	}

// RoomEventObserver Methods

	protected override void Awake()
	{
		base.Awake();
		
		//wait until we're fired to bother updating
		if (Application.isPlaying)
			enabled = false;
	}

	protected override void OnActivate(bool activate)
	{
		StartCountdown(_time, FireOnActivate, activate);
	}
	
	protected override void OnFire(bool fast)
	{
		// Fast fires skip the delay and drop any pending countdowns.
		if (fast)
		{
			enabled = false;
			counts.Clear();
			FireNext(FireFire, fast);
		}
		else StartCountdown(_time, FireFire, fast);
	}

	protected override void OnReset()
	{
		for (int i = _realObservers.Length - 1; i >= 0; i--)
		{
			RoomEventObserver obs = _realObservers[i];
			if (obs != null) obs.FireOnReset();
		}
	}

	protected override void OnDisable()
	{
		if (_stopOnDisable)
			counts.Clear();
		
		base.OnDisable();
	}

// Private Methods

	private static void FireFire(RoomEventObserver obs, bool value) { obs.FireOnFire(value); }
	private static void FireOnActivate(RoomEventObserver obs, bool value) { obs.FireOnActivate(value); }
	private static void FireOnReset(RoomEventObserver obs, bool value) { obs.FireOnReset(); }

	private void StartCountdown(float time, PerObserverFunc func, bool value)
	{
		enabled = true;
		counts.Add(new CountData(func, value, time));
	}

	private void FireNext(PerObserverFunc f, bool value)
	{
		if (_realObservers != null)
		{
			Entity trig = Triggerer;
			for (int i = 0; i < _realObservers.Length; i++)
			{
				RoomEventObserver cObs = _realObservers[i];
				if (cObs != null)
				{
					cObs.SetTriggerer(trig, false);
					f(cObs, value);
				}
			}
		}
	}
}
