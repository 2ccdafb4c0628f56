/*
 * Sends the named event with no argument on activation and on every fire, fast or not. It goes to
 * the target room object's local events if a target is set, otherwise to the global
 * GenericGameEvents.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Send generic event observer")]
public class SendGenericEventObserver : RoomEventObserver
{
	[SerializeField]
	private string _eventName;
	[SerializeField]
	private RoomObject _target;
		
	private void DoSend()
	{
		if (this._target == null)
		{
			GenericGameEvents.Instance.SendEvent(this._eventName, null);
			return;
		}
		this._target.LocalEvents.SendEvent(this._eventName, null);
	}
		
	protected override void OnActivate(bool activate)
	{
		if (activate)
		{
			this.DoSend();
		}
	}
		
	protected override void OnFire(bool fast)
	{
		this.DoSend();
	}
}
