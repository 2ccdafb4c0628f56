/*
 * Applies a list of commands to TimerTrigger components (start, pause, restart or zero) each time
 * the event activates or fires, fast or not.
 */
using System;
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Timer change observer")]
public class TimerChangeEventObserver : RoomEventObserver
{
	[SerializeField]
	private TimerChangeEventObserver.Data[] _data;
		
	private void DoChange()
	{
		if (this._data != null)
		{
			// Entries run in array order, so commands aimed at the same timer happen in the listed
			// sequence.
			for (int i = 0; i < this._data.Length; i++)
			{
				this._data[i].Apply();
			}
		}
	}
		
	protected override void OnActivate(bool activate)
	{
		if (activate)
		{
			this.DoChange();
		}
	}
		
	protected override void OnFire(bool fast)
	{
		this.DoChange();
	}
		
	[Serializable]
	public class Data
	{
		public void Apply()
		{
			if (this.timer != null)
			{
				switch (this.mode)
				{
				case TimerChangeEventObserver.Mode.Start:
					this.timer.StartTimer();
					return;
				case TimerChangeEventObserver.Mode.Pause:
					this.timer.PauseTimer();
					return;
				case TimerChangeEventObserver.Mode.Restart:
					this.timer.RestartTimer();
					return;
				case TimerChangeEventObserver.Mode.Zero:
					this.timer.ZeroTimer();
					return;
				// Any other mode value does nothing.
				default:
					return;
				}
			}
		}
			
		public TimerTrigger timer;
			
		/// <summary>
		/// With no initializer, new entries default to Start, the first enum value.
		/// </summary>
		public TimerChangeEventObserver.Mode mode;
	}
		
	public enum Mode
	{
		Start,
		Pause,
		Restart,
		Zero
	}
}
