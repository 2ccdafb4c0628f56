/*
 * Switches KeepSliding on or off for each configured RoomPushable whenever the event activates or
 * fires, fast fires included.
 */
using System;
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Pushable change observer")]
public class PushableChangeEventObserver : RoomEventObserver
{
	[SerializeField]
	private PushableChangeEventObserver.Data[] _data;
		
	private void DoChange()
	{
		if (this._data != null)
		{
			// Entries run in array order, so if two entries name the same pushable, the last one's
			// mode wins.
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
			if (this.pushable != null)
			{
				switch (this.mode)
				{
				case PushableChangeEventObserver.Mode.EnableSlide:
					this.pushable.KeepSliding = true;
					return;
				case PushableChangeEventObserver.Mode.DisableSlide:
					this.pushable.KeepSliding = false;
					return;
				default:
					return;
				}
			}
		}
			
		public RoomPushable pushable;
			
		/// <summary>
		/// New entries default to DisableSlide, the enum's second value.
		/// </summary>
		public PushableChangeEventObserver.Mode mode = PushableChangeEventObserver.Mode.DisableSlide;
	}
		
	public enum Mode
	{
		EnableSlide,
		DisableSlide
	}
}
