/*
 * Relays this observer's events to another trigger, passing the current triggerer along.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Trigger delegate observer")]
public class TriggerDelegateEventObserver : RoomEventObserver
{
    [SerializeField]
    RoomTrigger _target;
    [SerializeField]
    bool _forceFire;
    [SerializeField]
    bool _forceUnfire;

    protected override void OnFire(bool fast)
    {
        // Fast fires, such as replays on wake, are not relayed; a slow fire fires the target
        // unless _forceUnfire is set.
        if (!fast && _target != null)
        {
            _target.SetTriggerer(Triggerer);

            if (_forceUnfire)
                _target.Unfire();
            else _target.Fire();
        }
    }

    protected override void OnActivate(bool activate)
    {
        if (_target != null)
        {
            _target.SetTriggerer(Triggerer);

            // _forceFire takes precedence over _forceUnfire; with neither set, the target follows
            // the activation state.
            if (_forceFire)
                _target.Fire();
            else if (_forceUnfire)
                _target.Unfire();
            else if (activate)
                _target.Fire();
            else _target.Unfire();
        }
    }
}
