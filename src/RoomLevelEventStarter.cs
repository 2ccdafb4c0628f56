/*
 * Connects a room object to level events. On activation it listens to a named cooldown timer, asks
 * the event motivator to recheck this object's events together with any shared ones, and starts
 * each local event. When the timer fires, one event that can currently fire is picked at random
 * from the own and shared events. Once that event is done the timer is reset, which starts the
 * next cycle. Deactivation stops the timer listener and every local event listener.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Room level event starter")]
public class RoomLevelEventStarter : RoomObjectComponent
{
    [SerializeField]
    private LevelCooldownTimer _timerOwner;
    [SerializeField]
    private string _timer; // timer to listen for this event
    [SerializeField]
    private LevelEventStarterData _sharedData;
    [SerializeField]
    private LevelEvent[] _events;
    [SerializeField]
    private LevelEvent[] _localEvents;

    private LevelCooldownTimer.EventListener listener;
    private List<LevelEventMotivator.Listener> localListeners;
    /// <summary>
    /// Uses the assigned timer owner, otherwise the global LevelCooldownTimer instance.
    /// </summary>
    private LevelCooldownTimer TimerOwner
    {
        get
        {
            return _timerOwner ?? LevelCooldownTimer.Instance;
        }
    }

    protected override void DoActivate(LevelRoom room)
    {
        var owner = TimerOwner;
        if(owner != null)
        {
            listener = owner.AddListener(_timer, TimerFired);
        }

        LevelEvent[] events;
        if(_sharedData != null)
        {
            // shared events are rechecked together with this room's own events
            var others = _sharedData.GetEvents();
            // The capacity covers both arrays. Shared events come first, and duplicates between
            // the two arrays are kept in this combined list.
            List<LevelEvent> all = new List<LevelEvent>(others.Length + (_events != null ? _events.Length : 0));
            all.AddRange(others);
            if(_events != null)
            {
                all.AddRange(_events);
            }

            events = all.ToArray();
        }
        else
        {
            events = _events;
        }

        LevelEventMotivator.RecheckEvents(events);
        if(_localEvents != null)
        {
            localListeners = new List<LevelEventMotivator.Listener>(_localEvents.Length);
            for(int i = 0; i < _localEvents.Length; ++i)
            {
                // Each returned listener is kept so DoDeactivate can stop it.
                localListeners.Add(LevelEventMotivator.MotivateLocalEvent(_localEvents[i], null));
            }
        }
    }

    protected override void DoDeactivate(LevelRoom room)
    {
        if (listener != null)
        {
            listener.Stop();
            listener = null;
        }

        if(localListeners != null)
        {
            for(int i = 0; i < localListeners.Count; ++i)
            {
                localListeners[i].StopEvent();
            }

            localListeners.Clear();
            // Nulling the list makes a second deactivation skip this block.
            localListeners = null;
        }
    }

    private static void EventDone(LevelEvent ev, LevelCooldownTimer timerOwner, string timer)
    {
        if(timerOwner != null)
        {
            timerOwner.ResetTimer(timer);
        }
    }

    private void TimerFired(LevelCooldownTimer timerOwner, string timer)
    {
        var avail = new List<LevelEvent>();
        // Collects this object's events that can fire. Shared events are added next only if they
        // are not already present, so an event in both lists is not weighted twice.
        for(int i = _events.Length-1; i >= 0; --i)
        {
            var e = _events[i];
            if(e != null && e.CanFire)
            {
                avail.Add(e);
            }
        }

        if(_sharedData != null)
        {
            var shared = _sharedData.GetEvents();
            for(int i = shared.Length - 1; i >= 0; --i)
            {
                var e = shared[i];
                if (e != null && e.CanFire && !avail.Contains(e))
                {
                    avail.Add(e);
                }
            }
        }

        if(avail.Count > 0)
        {
            // With int arguments Random.Range excludes the maximum, so three candidates give an
            // index from 0 to 2, each equally likely.
            var ind = Random.Range(0, avail.Count);
            // The callback captures the timer owner and name passed to TimerFired, so the matching
            // timer is reset when the event ends.
            LevelEventMotivator.MotivateEvent(avail[ind], (LevelEvent e) =>
            {
                EventDone(e, timerOwner, timer);
            });
        }
    }
}
