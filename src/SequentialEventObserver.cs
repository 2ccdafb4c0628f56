/*
 * Forwards fire, activate and reset to each observer in _sequence, in array order and within the
 * same call. Each one is handed this observer's triggerer first, and null slots are skipped.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Sequential observer")]
public class SequentialEventObserver : RoomEventObserver
{
	[SerializeField]
	private RoomEventObserver[] _sequence;
		
	protected override void OnFire(bool fast)
	{
		if (this._sequence == null)
		{
			return;
		}
		// The triggerer is read once before the loop, so every observer in the list gets the same
		// entity.
		Entity triggerer = this.Triggerer;
		for (int i = 0; i < this._sequence.Length; i++)
		{
			RoomEventObserver roomEventObserver = this._sequence[i];
			if (roomEventObserver != null)
			{
				roomEventObserver.SetTriggerer(triggerer, false);
				roomEventObserver.FireOnFire(fast);
			}
		}
	}
		
	protected override void OnActivate(bool activate)
	{
		if (this._sequence == null)
		{
			return;
		}
		Entity triggerer = this.Triggerer;
		for (int i = 0; i < this._sequence.Length; i++)
		{
			RoomEventObserver roomEventObserver = this._sequence[i];
			if (roomEventObserver != null)
			{
				roomEventObserver.SetTriggerer(triggerer, false);
				roomEventObserver.FireOnActivate(activate);
			}
		}
	}
		
	protected override void OnReset()
	{
		if (this._sequence == null)
		{
			return;
		}
		Entity triggerer = this.Triggerer;
		// Unlike a plain reset, this also passes the triggerer along before resetting each
		// observer.
		for (int i = 0; i < this._sequence.Length; i++)
		{
			RoomEventObserver roomEventObserver = this._sequence[i];
			if (roomEventObserver != null)
			{
				roomEventObserver.SetTriggerer(triggerer, false);
				roomEventObserver.FireOnReset();
			}
		}
	}
}
