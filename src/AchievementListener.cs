/*
 * Provides one shared IAchievementListener, created lazily on first access to Instance. It looks
 * up a sink through a static Create method named by the current platform. If the sink exists, it
 * is handed to an AchievementListener on a system object. If not, a DummyListener is used instead,
 * which ignores unlocks and reports itself inactive. Other components check IsActive before
 * subscribing to anything.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Something that listens for achievement events and sends them to the system
/// </summary>
public class AchievementListener : MonoBehaviour, IAchievementListener
{
    /// <summary>
    /// An object that receives an achievement unlocked event
    /// </summary>
    public interface IAchievementSink
    {
        void Unlock(AchievementId id);
    }

    /// <summary>
    /// Stands in when no sink exists, so callers can always call UnlockAchievement without null
    /// checks.
    /// </summary>
    class DummyListener : IAchievementListener
    {
        public void UnlockAchievement(AchievementId id)
        {
        }

        public bool IsActive
        {
            get
            {
                return false;
            }
        }
    }

    static IAchievementListener instance = null;

    IAchievementSink currentSink;

    /// <summary>
    /// Each id reaches the sink at most once per listener, however often UnlockAchievement is
    /// called for it.
    /// </summary>
    HashSet<AchievementId> recentlyUnlocked = new HashSet<AchievementId>();

    void IAchievementListener.UnlockAchievement(AchievementId id)
    {
        if(!recentlyUnlocked.Contains(id))
        {
            recentlyUnlocked.Add(id);

            currentSink.Unlock(id);
        }
    }

    bool IAchievementListener.IsActive
    {
        get
        {
            // True only after Init has supplied a sink, which Instance does just before publishing
            // the listener.
            return currentSink != null;
        }
    }

    static IAchievementSink GetCurrentSink()
    {
        // The sink is found by the platform's configured name and a static method called Create,
        // and a null result leads to the dummy listener.
        return Utility.CallCreateMethod<IAchievementSink>(PlatformInfo.Current.AchievementSinkName, "Create");
    }

    void Init(IAchievementSink sink)
    {
        this.currentSink = sink;
    }

    public static IAchievementListener Instance
    {
        get
        {
            if (instance == null)
            {
                var API = GetCurrentSink();

                if(API != null)
                {
                    var listener = SystemRoot.FindOrMakeSystemObject<AchievementListener>("Achievements");

                    listener.Init(API);

                    instance = listener;
                }
                else
                {
                    // No achievement sink was found, so make dummy event class
                    instance = new DummyListener();
                }
            }

            return instance;
        }
    }
}
