/*
 * Fires when a named game event is raised, listening on the owner's local events or on the global
 * event instance. The listener is registered on activation and stopped on deactivation, on
 * destroy, and after firing unless refire is set.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Triggers/Generic trigger")]
public class GenericTrigger : RoomTrigger
{
	protected override void DoEnable(RoomObject owner)
	{
		// The delegate is stored once so each registration uses the same instance.
		listener = GotEvent;
	}
	
	void GotEvent(object data)
	{
		if (!enabled || !gameObject.activeInHierarchy) {
			return;
		}
		
		// With refire, an already fired trigger is unfired first, so every event produces a fresh
		// fire.
		if (IsFired && _refire) {
			Unfire();
		}
		Fire();
	}
	
	protected override void DoActivate(LevelRoom room)
	{
		base.DoActivate(room);

		GenericGameEvents ev = _isLocal ? owner.LocalEvents : GenericGameEvents.Instance;
		
		// Stopping any earlier registration keeps reactivation from leaving two listeners.
		if (eventTag != null) {
			eventTag.Stop();
		}
		
		eventTag = ev.AddListener(_eventName, listener);
	}

	protected override void DoDeactivate(LevelRoom room)
	{
		if (eventTag != null) {
			eventTag.Stop();
		}
		base.DoDeactivate(room);
	}
	
	protected override void OnFire()
	{
		if (!_refire) {
			if (eventTag != null) {
				eventTag.Stop();
			}
			eventTag = null;
		}
	}

	protected override void OnDestroy()
	{
		listener = null;
		if (eventTag != null) {
			eventTag.Stop();
		}
		eventTag = null;
		
		base.OnDestroy();
	}

    [SerializeField]
    string _eventName;

    [SerializeField]
    bool _isLocal;

    [SerializeField]
    bool _refire;
	
	GenericGameEvents.EventFunc listener;
	GenericGameEvents.Tag eventTag;
}
