/*
 * Base for components that veto a trigger's changes. It registers with _trigger in Awake and
 * deregisters in OnDestroy. Subclasses override DoInhibitFire, which by default never vetoes.
 * Unfire checks use the same rule unless DoInhibitUnfire is overridden, and they always pass when
 * _inhibitUnfire is off.
 */
using UnityEngine;

public abstract class RoomTriggerInhibitor : MonoBehaviour, IRoomTriggerInhibitor
{
	[SerializeField]
	private RoomTrigger _trigger = null;
	[SerializeField]
	private bool _inhibitUnfire = true;
	
	protected virtual void Awake()
	{
		if(_trigger != null)
		{
			_trigger.RegisterInhibitor(this);
		}
	}
	
	protected virtual void OnDestroy()
	{
		if(_trigger != null)
		{
			_trigger.DeregisterInhibitor(this);
		}
	}
	
	protected virtual bool DoInhibitFire(RoomTrigger trigger)
	{
		return false;
	}
	
	protected virtual bool DoInhibitUnfire(RoomTrigger trigger)
	{
		return DoInhibitFire(trigger);
	}
	
	public bool CheckInhibitFire(RoomTrigger trigger)
	{
		return DoInhibitFire(trigger);
	}
	
	public bool CheckInhibitUnfire(RoomTrigger trigger)
	{
		return _inhibitUnfire && DoInhibitUnfire(trigger);
	}
}
