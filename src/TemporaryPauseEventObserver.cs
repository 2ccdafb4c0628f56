/*
 * Pauses an updatable layer for a fixed time, then fires the observers in _next. Starting the
 * timer requests a pause from ObjectUpdater and enables this component so UpdateObject counts
 * down. When time is up, the pause tag is released and the next observers fire. A fast fire skips
 * the pause and fires them at once.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Temporary pause observer")]
public class TemporaryPauseEventObserver : RoomEventObserver, IBaseUpdateable, IUpdatable
{
	[SerializeField]
	private float _pauseTime = 1f;
	[SerializeField]
	private UpdatableLayer _pauseLayer;
	[SerializeField]
	private RoomEventObserver[] _next;
	private bool isCountdown;
	private float timer;
	private ObjectUpdater.PauseTag listener;
		
	void IUpdatable.UpdateObject()
	{
		// Once the countdown is over, the next update turns this component off.
		if (!this.isCountdown)
		{
			base.enabled = false;
			return;
		}
		this.timer -= Time.deltaTime;
		if (this.timer <= 0f)
		{
			this.isCountdown = false;
			this.ClearTimer();
			this.FireNext(false);
		}
	}
		
	private void FireNext(bool fast)
	{
		if (this._next != null)
		{
			Entity triggerer = this.Triggerer;
			// Observers are fired from the last index down to the first.
			for (int i = this._next.Length - 1; i >= 0; i--)
			{
				if (this._next[i] != null)
				{
					this._next[i].SetTriggerer(triggerer, false);
					this._next[i].FireOnFire(fast);
				}
			}
		}
	}
		
	private void StartTimer()
	{
		this.timer = this._pauseTime;
		// Any earlier pause is released before a new one is requested, so a restart during a pause
		// holds only one pause tag and the timer starts over.
		this.ClearTimer();
		this.listener = ObjectUpdater.Instance.RequestPause(this._pauseLayer);
		this.isCountdown = true;
		base.enabled = true;
	}
		
	private void ClearTimer()
	{
		if (this.listener != null)
		{
			this.listener.Release();
			this.listener = null;
		}
	}
		
	protected override void OnActivate(bool activate)
	{
		if (activate)
		{
			this.StartTimer();
		}
	}
		
	protected override void OnFire(bool fast)
	{
		if (!fast)
		{
			this.StartTimer();
			return;
		}
		this.FireNext(fast);
	}
		
	protected override void OnDisable()
	{
		this.ClearTimer();
		base.OnDisable();
	}
}
