/*
 * Keeps named timers that wrap at their wrapTime, and lets other components read or advance them
 * by name, either in raw units or as a fraction of the wrap period. The public setters all go
 * through a private SetTime, which first fires threshold events registered with AddEventListener
 * and then stores the wrapped value. Names resolve through a dictionary built from _timers on
 * first use. With a SaverOwner assigned, values are loaded on reload and written on gather, split
 * between a world path and a global path by each timer's global flag.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Ittle 2/Level/Environment/Level time")]
public class LevelTime : MonoBehaviour {
    public delegate void TimeEventFunc(LevelTime timeObj, float value);

    [System.Serializable]
    public class TimerData {
        public string name;
        public float currTime;
        public bool global;
        public float wrapTime = 24.0f;
    }

    /// <summary>
    /// Pending threshold callback. fired is only set for repeating events and is cleared when the
    /// time drops below minTime again, so each pass over the threshold fires once.
    /// </summary>
    private struct TimeEventData {
        public float minTime;
        public TimeEventFunc func;
        public TimerData timer;
        public bool repeat;
        public bool fired;

        public TimeEventData(float minTime, TimeEventFunc func,
            TimerData timer, bool repeat) {

            this.minTime = minTime;
            this.func = func;
            this.timer = timer;
            this.repeat = repeat;
            fired = false;
        }
    }

    /// <summary>
    /// Returned by AddEventListener; Stop clears its fields before removing the event, so a second
    /// Stop does nothing.
    /// </summary>
    public class TimeEventListener {
        LevelTime owner;
        TimeEventFunc func;
        TimerData timer;

        public TimeEventListener(LevelTime owner,
            TimerData timer, TimeEventFunc func) {
            this.owner = owner;
            this.func = func;
            this.timer = timer;
        }

        public void Stop() {
            var _owner = owner;
            var _func = func;
            var _timer = timer;

            owner = null;
            func = null;
            timer = null;

            if (_owner != null) {
                _owner.RemoveListener(_func, _timer);
            }
        }
    }

    [SerializeField]
    private TimerData[] _timers;
    [SerializeField]
    private SaverOwner _saver;

    private List<TimeEventData> events = new List<TimeEventData>();
    private Dictionary<string, TimerData> savedTimerLookup;

    /// <summary>
    /// Built backward, so when two entries share a name the earlier one in _timers overwrites the
    /// later and is the one found.
    /// </summary>
    private Dictionary<string, TimerData> Timers {
        get {
            if (savedTimerLookup == null) {
                savedTimerLookup = new Dictionary<string, TimerData>();
                for (int i = _timers.Length - 1; i >= 0; --i) {
                    savedTimerLookup[_timers[i].name] = _timers[i];
                }
            }

            return savedTimerLookup;
        }
    }

    private TimerData GetTimer(string name) {
        TimerData timer;
        Timers.TryGetValue(name, out timer);
        return timer;
    }

    public float GetTime(string timerName) {
        TimerData timer = GetTimer(timerName);
        return (timer != null) ? timer.currTime : 0.0f;
    }

    /// <summary>
    /// Events see the unwrapped value and run before currTime changes. With wrapTime 24, 23.9 plus
    /// 0.2 passes 24.1 to callbacks, which still read 23.9 from GetTime, and then 0.1 is stored.
    /// </summary>
    private void SetTime(TimerData timer, float value) {
        CheckEvents(value, timer);
        
        if (timer.wrapTime > 0f) {
            timer.currTime = Mathf.Repeat(value, timer.wrapTime);
        }
        else {
            timer.currTime = value;
        }
    }

    public void SetTime(string timerName, float value) {
        TimerData timer = GetTimer(timerName);
        if (timer != null) {
            SetTime(timer, value);
        }
    }

    public void UpdateTime(string timerName, float delta) {
        TimerData timer = GetTimer(timerName);
        if (timer != null) {
            SetTime(timer, timer.currTime + delta);
        }
    }

    /// <summary>
    /// For example currTime 6 with wrapTime 24 gives 0.25; an unknown name gives 0.
    /// </summary>
    public float GetTimePercent(string timerName) {
        TimerData timer = GetTimer(timerName);
        return (timer != null) ? (timer.currTime / timer.wrapTime) : 0.0f;
    }

    /// <summary>
    /// A fraction of 1 with wrapTime 24 becomes 24, which events see before it wraps to 0.
    /// </summary>
    public void SetTimePercent(string timerName, float value) {
        TimerData timer = GetTimer(timerName);
        if (timer != null) {
            SetTime(timer, value * timer.wrapTime);
        }
    }

    /// <summary>
    /// For an unknown name nothing is registered, but a listener is still returned. A minTime
    /// already below the current time fires on the next write.
    /// </summary>
    public TimeEventListener AddEventListener(string timerName, float time, bool repeating,
        TimeEventFunc func) {

        TimerData timer = GetTimer(timerName);
        if (timer != null) {
            events.Add(new TimeEventData(time, func, timer, repeating));
        }

        return new TimeEventListener(this, timer, func);
    }

    /// <summary>
    /// Removes only the newest entry matching both the function and the timer, so a function
    /// registered twice needs two Stop calls.
    /// </summary>
    private void RemoveListener(TimeEventFunc func, TimerData timer) {
        for (int i = events.Count - 1; i >= 0; --i) {
            if (events[i].func == func) {
                if (events[i].timer == timer) {
                    events.RemoveAt(i);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Runs backward so RemoveAt does not skip entries. Each entry is a struct copy, so changes to
    /// fired must be written back to events[i]. A one-shot event is removed before its callback
    /// runs.
    /// </summary>
    private void CheckEvents(float time, TimerData timer) {
        for (int i = events.Count - 1; i >= 0; --i) {
            TimeEventData evt = events[i];
            if (evt.timer != timer) {
                continue;
            }

            if (evt.func == null) {
                events.RemoveAt(i);
            }
            else if (!evt.fired) {
                if (time >= evt.minTime) {
                    TimeEventFunc func = evt.func;

                    if (evt.repeat) {
                        evt.fired = true;
                        events[i] = evt;
                    }
                    else {
                        events.RemoveAt(i);
                    }

                    if (func != null) {
                        func(this, time);
                    }
                }
            }
            else if (time < evt.minTime) {
                evt.fired = false;
                events[i] = evt;
            }
        }
    }

    void Awake() {
        if (_saver != null) {
            _saver.OnReloadData += LoadData;
            _saver.OnGatherData += SaveData;

            if (_saver.IsReady) {
                LoadData();
            }
        }
    }

    void OnDestroy() {
        if (_saver != null) {
            _saver.OnReloadData -= LoadData;
            _saver.OnGatherData -= SaveData;
        }
    }

    private void LoadData() {
        bool globalTimer = false;
        // Non-global timers come from the world path, with 0 passed as the fallback value; global
        // ones are only noted here.
        IDataSaver saver = _saver.GetSaver("/world/time", true);
        if (saver != null) {
            for (int i = _timers.Length - 1; i >= 0; --i) {
                TimerData timer = _timers[i];
                if (!timer.global) {
                    timer.currTime = SaverOwner.LoadSaveData(timer.name, saver,
                        0.0f);
                }
                else {
                    globalTimer = true;
                }
            }
        }

        // Without world time data the loop above never sees the global timers, so look for them anyway.
        if (globalTimer || saver == null) {
            saver = _saver.GetSaver("/global/time", true);

            if (saver != null) {
                for (int i = _timers.Length - 1; i >= 0; --i) {
                    TimerData timer = _timers[i];

                    if (timer.global) {
                        timer.currTime = SaverOwner.LoadSaveData(timer.name, saver,
                            0.0f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mirrors LoadData: non-global timers go under the world path, and the global path is fetched
    /// only when at least one timer is global.
    /// </summary>
    private void SaveData() {
        bool globalTimer = false;
        IDataSaver saver = _saver.GetSaver("/world/time", false);
        for (int i = 0; i < _timers.Length; ++i) {
            TimerData timer = _timers[i];
            if (!timer.global) {
                saver.SaveFloat(timer.name, timer.currTime);
            }
            else {
                globalTimer = true;
            }
        }

        if (globalTimer) {
            saver = _saver.GetSaver("/global/time", false);
            for (int i = 0; i < _timers.Length; ++i) {
                TimerData timer = _timers[i];
                if (timer.global) {
                    saver.SaveFloat(timer.name, timer.currTime);
                }
            }
        }
    }

    /// <summary>
    /// Unity's null check also treats a destroyed object as null, so the lookup runs again after
    /// the cached instance is destroyed.
    /// </summary>
    private static LevelTime instance;
    public static LevelTime Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType<LevelTime>();
            }
            return instance;
        }
    }
}
