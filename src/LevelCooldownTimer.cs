/*
 * Runs named countdown timers, each seeded with a random value from its range, and calls the
 * listeners on a timer once when it reaches zero; the timer then stays idle until ResetTimer
 * reseeds it. The timer list is built lazily from the serialized array and shared by updates,
 * lookups and persistence. Remaining times are stored per timer name in a "cooldowns" local saver
 * of the SaverOwner's world storage, written on the gather event and read on the reload event.
 * Listeners are detached lazily: their slot is nulled and pruned at the next firing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelCooldownTimer : UpdateBehaviour, IUpdatable
{
    public delegate void EventFunc(LevelCooldownTimer timer, string timerName);

    [Serializable]
    public class Timer
    {
        public string name;
        /// <summary>
        /// Its randomValue seeds the countdown at creation, on Reset and on reload when
        /// repeatOnLoad applies.
        /// </summary>
        public Range time;
        /// <summary>
        /// On load, an expired timer is restarted with a new random value instead of staying idle.
        /// </summary>
        public bool repeatOnLoad;
    }


    /// <summary>
    /// Multiplies Time.deltaTime; 2 makes every timer run down twice as fast, and 0 freezes them.
    /// </summary>
    [SerializeField]
    private float _timeFactor = 1.0f;

    [SerializeField]
    private SaverOwner _saver;

    [SerializeField]
    private UpdatableLayer _updateLayer;

    [SerializeField]
    private Timer[] _timers;


    /// <summary>
    /// Handle returned by AddListener. Stop clears owner and func before removing, so calling it
    /// again does nothing. Dummy has no owner, so its Stop is always a no-op.
    /// </summary>
    public class EventListener
    {
        private LevelCooldownTimer owner;
        private string timer;
        private EventFunc func;

        public EventListener(LevelCooldownTimer owner, string timer, EventFunc func)
        {
            this.owner = owner;
            this.timer = timer;
            this.func = func;
        }

        public static readonly EventListener Dummy = new EventListener(null, null, null);

        public void Stop()
        {
            var currOwn = owner;
            var currFunc = func;

            owner = null;
            func = null;

            if (currOwn != null)
            {
                currOwn.RemoveListener(timer, currFunc);
            }
        }
    }

    private class TimerData
    {
        private LevelCooldownTimer owner;
        private Timer timer;
        private float currTime;
        private List<EventFunc> listeners = new List<EventFunc>();

        public TimerData(LevelCooldownTimer owner, Timer timer)
        {
            this.owner = owner;
            this.timer = timer;

            // The random seed is in place before any saved value is loaded.
            this.currTime = timer.time.randomValue;
        }

        /// <summary>
        /// A saved value replaces the seed. Example: a saved 0 or -0.05 with repeatOnLoad true gets
        /// a fresh random value; with it false, the timer stays idle until reset.
        /// </summary>
        public void Load(IDataSaver saver)
        {
            if (saver.HasData(timer.name))
            {
                currTime = saver.LoadFloat(timer.name);
            }

            if (currTime <= 0.0f && timer.repeatOnLoad)
            {
                currTime = timer.time.randomValue;
            }
        }

        public void Save(IDataSaver saver)
        {
            saver.SaveFloat(timer.name, currTime);
        }

        public void AddListener(EventFunc func)
        {
            listeners.Add(func);
        }

        /// <summary>
        /// Entries are nulled instead of removed, so a listener can stop itself while the firing
        /// loop runs without shifting indices. Every matching entry is cleared.
        /// </summary>
        public void RemoveListener(EventFunc func)
        {
            for (int i = listeners.Count - 1; i >= 0; --i)
            {
                if (listeners[i] == func)
                {
                    listeners[i] = null;
                }
            }
        }

        public string Name
        {
            get { return timer.name; }
        }

        public bool Enabled
        {
            get
            {
                return currTime > 0.0f;
            }
        }

        public void Reset()
        {
            currTime = timer.time.randomValue;
        }

        /// <summary>
        /// The caller only invokes this while currTime &gt; 0. Example: currTime 0.05 and dt 0.1
        /// give -0.05, so listeners fire once, newest first, and the timer is skipped afterwards.
        /// Null slots are pruned here.
        /// </summary>
        public void Update(float dt)
        {
            currTime -= dt;
            if (currTime <= 0.0f)
            {
                for (int i = listeners.Count - 1; i >= 0; --i)
                {
                    var func = listeners[i];
                    if (func == null)
                    {
                        listeners.RemoveAt(i);
                    }
                    else
                    {
                        func(owner, timer.name);
                    }
                }
            }
        }
    }

    private List<TimerData> savedTimers;

    void IUpdatable.UpdateObject()
    {
        var dt = Time.deltaTime * _timeFactor;

        var timers = GetTimers();
        for (int i = timers.Count - 1; i >= 0; --i)
        {
            var timer = timers[i];
            if (timer.Enabled)
            {
                timer.Update(dt);
            }
        }
    }


    /// <summary>
    /// Built once on first use; later changes to _timers are not picked up.
    /// </summary>
    private List<TimerData> GetTimers()
    {
        if (savedTimers == null)
        {
            savedTimers = new List<TimerData>(_timers.Length);

            for (int i = 0; i < _timers.Length; ++i)
            {
                savedTimers.Add(new TimerData(this, _timers[i]));
            }
        }

        return savedTimers;
    }

    /// <summary>
    /// The search runs from the end, so with duplicate names the last timer in _timers wins. An
    /// unknown name gives null.
    /// </summary>
    private TimerData GetTimerByName(string timer)
    {
        var timers = GetTimers();
        for (int i = timers.Count - 1; i >= 0; --i)
        {
            if (timers[i].Name == timer)
            {
                return timers[i];
            }
        }

        return null;
    }

    private void RemoveListener(string timer, EventFunc func)
    {
        var timerData = GetTimerByName(timer);
        if (timerData != null)
        {
            timerData.RemoveListener(func);
        }
    }

    /// <summary>
    /// An unknown name returns the shared Dummy, so callers can always call Stop on the result.
    /// </summary>
    public EventListener AddListener(string timer, EventFunc func)
    {
        var timerData = GetTimerByName(timer);
        if (timerData != null)
        {
            timerData.AddListener(func);
            return new EventListener(this, timer, func);
        }
        else
        {
            return EventListener.Dummy;
        }
    }

    public void ResetTimer(string timer)
    {
        var timerData = GetTimerByName(timer);
        if (timerData != null)
        {
            timerData.Reset();
        }
    }

    /// <summary>
    /// Subscribes for later reloads and gathers, and also loads at once if the saver already
    /// reports ready.
    /// </summary>
    private void Awake()
    {
        if (_saver != null)
        {
            _saver.OnReloadData += LoadData;
            _saver.OnGatherData += SaveData;

            if (_saver.IsReady)
            {
                LoadData();
            }
        }
    }

    void OnDestroy()
    {
        if (_saver != null)
        {
            _saver.OnReloadData -= LoadData;
            _saver.OnGatherData -= SaveData;
        }
    }

    /// <summary>
    /// Without a "cooldowns" saver, timers keep their random seeds.
    /// </summary>
    private void LoadData()
    {
        if (_saver.WorldStorage.HasLocalSaver("cooldowns"))
        {
            var saver = _saver.WorldStorage.GetLocalSaver("cooldowns");
            var timers = GetTimers();
            for (int i = timers.Count - 1; i >= 0; --i)
            {
                timers[i].Load(saver);
            }
        }
    }
    /// <summary>
    /// Expired timers are saved with their zero or negative value, which Load then treats as
    /// expired.
    /// </summary>
    private void SaveData()
    {
        var saver = _saver.WorldStorage.GetLocalSaver("cooldowns");
        var timers = GetTimers();
        for (int i = timers.Count - 1; i >= 0; --i)
        {
            timers[i].Save(saver);
        }
    }

    protected override UpdatableLayer GetUpdatableLayer()
    {
        return _updateLayer;
    }

    /// <summary>
    /// Cached after the first FindObjectOfType; it stays null while no instance exists.
    /// </summary>
    static private LevelCooldownTimer instance;


    static public LevelCooldownTimer Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<LevelCooldownTimer>();
            }

            return instance;
        }
    }
}
