/*
 * Runs level events over time and keeps their progress across loads. Running events are held as
 * global or local records, updated each frame until they report done; then the event is stopped
 * and its callback fires. A global event whose object is missing from the current list is parked
 * as a fake record that keeps only its name and timers, and CheckEvents moves records between the
 * two forms as the list changes. Only global and fake records are saved, and a load restores
 * everything as fake records until CheckEvents finds matching events. One shared instance is
 * reached through the static helpers.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelEventMotivator : UpdateBehaviour, IUpdatable
{
    public delegate void OnDoneFunc(LevelEvent ev);

    /// <summary>
    /// Found or created lazily by MainMotivator and used by every static helper.
    /// </summary>
    private static LevelEventMotivator mainMotivator;

    private List<RealEventData> realEvents = new List<RealEventData>();
    /// <summary>
    /// Local events are updated like global ones but are never parked, saved, or stopped by
    /// StopAll.
    /// </summary>
    private List<RealEventData> localEvents = new List<RealEventData>();
    /// <summary>
    /// Timers of global events whose LevelEvent is not currently available, kept by name until the
    /// event can be restarted.
    /// </summary>
    private List<FakeEventData> fakeEvents = new List<FakeEventData>();

    private class RealEventData
    {
        public LevelEvent ev;
        public OnDoneFunc onDone;

        public RealEventData(LevelEvent ev, OnDoneFunc onDone)
        {
            this.ev = ev;
            this.onDone = onDone;
        }

        /// <summary>
        /// Fields are cleared before StopEvent and the callback run, so a nested or repeated Stop
        /// does nothing; the callback gets the stopped event, or null if it was already cleared.
        /// </summary>
        public void Stop()
        {
            LevelEvent cev = this.ev;
            this.ev = null;
            OnDoneFunc cdone = this.onDone;
            this.onDone = null;

            if (cev != null)
            {
                cev.StopEvent();
            }

            if (cdone != null)
            {
                cdone(cev);
            }
        }

        /// <summary>
        /// True means finished; a record with no event counts as done and is removed on the next
        /// update.
        /// </summary>
        public bool Update(float dt)
        {
            return (ev == null || ev.UpdateEvent(dt));
        }
    }

    private class FakeEventData
    {
        public string eventName;
        public float timer;
        public float startTime;

        public FakeEventData(string name, float time, float startTime)
        {
            this.eventName = name;
            this.timer = time;
            this.startTime = startTime;
        }

        /// <summary>
        /// Counts the timer down and reports done once it reaches zero, after which the record is
        /// dropped with no callback. Example: timer 1.0 with dt 0.4 goes to 0.6, then 0.2, then
        /// -0.2, so it is done on the third frame.
        /// </summary>
        public bool Update(float dt)
        {
            return ((timer -= dt) <= 0.0f);
        }
    }

    /// <summary>
    /// Handle returned when an event starts: Stop only detaches the callback, while StopEvent ends
    /// the event itself.
    /// </summary>
    public class Listener
    {
        private LevelEventMotivator owner;
        private OnDoneFunc func;
        private RealEventData data;

        public Listener(LevelEventMotivator owner, OnDoneFunc func, object data)
        {
            this.owner = owner;
            this.func = func;
            // data must be a RealEventData, or this cast throws.
            this.data = (RealEventData)data;
        }

        public void Stop()
        {
            LevelEventMotivator cowner = owner;
            OnDoneFunc cfunc = func;
            owner = null;
            func = null;

            if (cowner != null)
            {
                // Only the callback is detached; the event keeps running until it finishes or
                // StopEvent is called.
                cowner.ClearListener(cfunc);
            }
        }

        /// <summary>
        /// Fires the callback if it is still attached; the record stays in its list until the next
        /// update sees it has no event and removes it.
        /// </summary>
        public void StopEvent()
        {
            RealEventData cdata = data;
            data = null;

            if (cdata != null)
            {
                cdata.Stop();
            }
        }
    }

    void IUpdatable.UpdateObject()
    {
        if (realEvents.Count == 0 && fakeEvents.Count == 0 && localEvents.Count == 0)
        {
            return;
        }

        float dt = Time.deltaTime;

        // Each list is walked backward so that RemoveAt does not skip an entry, and each record is
        // stopped before removal, so its callback runs inside this update.
        for (int i = realEvents.Count - 1; i >= 0; --i)
        {
            RealEventData dat = realEvents[i];
            if (dat.Update(dt))
            {
                dat.Stop();
                realEvents.RemoveAt(i);
            }
        }

        for (int i = localEvents.Count - 1; i >= 0; --i)
        {
            RealEventData dat = localEvents[i];
            if (dat.Update(dt))
            {
                dat.Stop();
                localEvents.RemoveAt(i);
            }
        }

        for (int i = fakeEvents.Count - 1; i >= 0; --i)
        {
            FakeEventData dat = fakeEvents[i];
            if (dat.Update(dt))
            {
                fakeEvents.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Matches by delegate equality, so every real or local event registered with the same callback
    /// loses it.
    /// </summary>
    private void ClearListener(OnDoneFunc func)
    {
        ClearListener(realEvents, func);
        ClearListener(localEvents, func);
    }

    private static void ClearListener(List<RealEventData> events, OnDoneFunc func)
    {
        for (int i = events.Count - 1; i >= 0; --i)
        {
            if (events[i].onDone == func)
            {
                events[i].onDone = null;
            }
        }
    }

    private static int IndexOfEvent(List<RealEventData> events, LevelEvent e)
    {
        for (int i = events.Count - 1; i >= 0; --i)
        {
            if (events[i].ev == e)
            {
                return i;
            }
        }

        return -1;
    }

    private static int IndexOfEvent(List<FakeEventData> events, string e)
    {
        for (int i = events.Count - 1; i >= 0; --i)
        {
            if ((events[i]).eventName == e)
            {
                return i;
            }
        }

        return -1;
    }

    private static bool ContainsEvent(LevelEvent[] events, LevelEvent e)
    {
        for (int i = events.Length - 1; i >= 0; --i)
        {
            if (events[i] == e)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Matches by object name, skipping null entries and events that cannot fire; with duplicate
    /// names the last eligible entry wins.
    /// </summary>
    private static LevelEvent GetStartingEvent(LevelEvent[] events, string e)
    {
        for (int i = events.Length - 1; i >= 0; --i)
        {
            if (events[i] == null || (!events[i].CanFire))
            {
                continue;
            }

            if ((events[i]).name == e)
            {
                return events[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Records start with no callback; the public overload attaches one afterward.
    /// </summary>
    private RealEventData StartEvent(LevelEvent ev, float atTime, float maxTime, bool local)
    {
        ev.StartEvent(atTime, maxTime);

        RealEventData newData = new RealEventData(ev, null);
        if (local)
        {
            localEvents.Add(newData);
        }
        else
        {
            realEvents.Add(newData);
        }
        return newData;
    }

    /// <summary>
    /// Stopping fires the callbacks of global events, while fake records are discarded without any
    /// callback.
    /// </summary>
    private void StopAll()
    {
        fakeEvents.Clear();
        for (int i = realEvents.Count - 1; i >= 0; --i)
        {
            realEvents[i].Stop();
        }
        realEvents.Clear();
    }

    public Listener StartEvent(LevelEvent ev, OnDoneFunc onDone, bool local)
    {
        RealEventData baseData = StartEvent(ev, 0.0f, 0.0f, local);
        baseData.onDone = onDone;

        return new Listener(this, onDone, baseData);
    }

    /// <summary>
    /// Run when the set of available events changes. First, each fake record whose name matches an
    /// entry that exists and can fire is restarted as a global event, with its timer and start time
    /// as the two start arguments. Then each global event no longer in the list is stopped, which
    /// fires its callback, and replaced by a fake record holding its name, Timer and StartTime.
    /// </summary>
    public void CheckEvents(LevelEvent[] events)
    {
        for (int i = fakeEvents.Count - 1; i >= 0; --i)
        {
            FakeEventData fdat = fakeEvents[i];
            LevelEvent ev = GetStartingEvent(events, fdat.eventName);
            if (ev != null)
            {
                fakeEvents.RemoveAt(i);
                StartEvent(ev, fdat.timer, fdat.startTime, false);
            }
        }

        for (int i = realEvents.Count - 1; i >= 0; --i)
        {
            RealEventData rdat = realEvents[i];
            if (rdat.ev != null && !ContainsEvent(events, rdat.ev))
            {
                float timer = rdat.ev.Timer;
                float startTime = rdat.ev.StartTime;
                fakeEvents.Add(new FakeEventData((rdat.ev).name, timer, startTime));
                realEvents.RemoveAt(i);
                rdat.Stop();
            }
        }
    }

    /// <summary>
    /// Stops running global events, then restores every sub-saver as a fake record named after it;
    /// the events restart only when CheckEvents finds them.
    /// </summary>
    public void LoadCurrent(IDataSaver saver)
    {
        StopAll();

        string[] saverNames = saver.GetLocalSaverNames();
        for (int i = 0; i < saverNames.Length; ++i)
        {
            IDataSaver currSave = saver.GetLocalSaver(saverNames[i]);
            float time = currSave.LoadFloat("time");
            float startTime = currSave.LoadFloat("startTime");
            fakeEvents.Add(new FakeEventData(saverNames[i], time, startTime));
        }
    }

    /// <summary>
    /// Writes one sub-saver per event name with its time and start time; local events are not
    /// written.
    /// </summary>
    public void SaveCurrent(IDataSaver saver)
    {
        for (int i = 0; i < realEvents.Count; ++i)
        {
            LevelEvent realData = realEvents[i].ev;
            if (realData == null)
            {
                continue;
            }
            IDataSaver currSave = saver.GetLocalSaver((realData).name);
            currSave.SaveFloat("time", realData.Timer);
            currSave.SaveFloat("startTime", realData.StartTime);
        }

        for (int i = 0; i < fakeEvents.Count; ++i)
        {
            FakeEventData fakeData = fakeEvents[i];
            IDataSaver currSave = saver.GetLocalSaver(fakeData.eventName);
            currSave.SaveFloat("time", fakeData.timer);
            currSave.SaveFloat("startTime", fakeData.startTime);
        }
    }

    /// <summary>
    /// Found or created under the system root on first access, then cached.
    /// </summary>
    public static LevelEventMotivator MainMotivator
    {
        get
        {
            if (mainMotivator == null)
            {
                mainMotivator = SystemRoot.FindOrMakeSystemObject<LevelEventMotivator>("EventMotivator", true);
            }
            return mainMotivator;
        }
    }

    /// <summary>
    /// Starts ev as a global event, which can be parked, saved and restored.
    /// </summary>
    public static Listener MotivateEvent(LevelEvent ev, OnDoneFunc onDone = null)
    {
        return MainMotivator.StartEvent(ev, onDone, false);
    }

    /// <summary>
    /// Starts ev as a local event, which is updated but never parked by CheckEvents or saved.
    /// </summary>
    public static Listener MotivateLocalEvent(LevelEvent ev, OnDoneFunc onDone = null)
    {
        return MainMotivator.StartEvent(ev, onDone, true);
    }

    public static void RecheckEvents(LevelEvent[] events)
    {
        MainMotivator.CheckEvents(events);
    }
}
