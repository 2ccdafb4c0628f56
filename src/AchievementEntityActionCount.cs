/*
 * Unlocks an achievement when an EntityAction stays active for _time seconds, and can also report
 * how long the action lasted as a game stat. Awake subscribes to the action's fire and stop events
 * only when achievements or stats are active, and leaves the component disabled. GotAction enables
 * the component and restarts the countdown. LostAction disables it and pushes the elapsed time as
 * a stat.
 */
using UnityEngine;

/// <summary>
/// When an entity has an action for a certain amount of time, the achievement will be unlocked
/// </summary>
public class AchievementEntityActionCount : UpdateBehaviour, IBaseUpdateable, IUpdatable
{
    [SerializeField] AchievementId _result;
    [SerializeField] GameStatId _statResult;
    [SerializeField] EntityAction _target;
    [SerializeField] float _time;
    [SerializeField] float _statMultiplier = 10;
    [SerializeField] float _minStatTime = 1;

    float timer = 0.0f;
    bool hasStats = false;
    bool clearedAch = false;

    void IUpdatable.UpdateObject()
    {
        timer -= Time.deltaTime;

        // clearedAch limits the unlock to one per component lifetime, and it starts true when
        // achievements are inactive, so only stats are gathered then.
        if(!clearedAch && timer <= 0.0f)
        {
            clearedAch = true;

            // With no stats to report, nothing more is needed after the unlock, so the component
            // disables itself and unsubscribes.
            if (!hasStats)
            {
                enabled = false;

                SimpleCleanup();
            }

            AchievementListener.Instance.UnlockAchievement(_result);
        }
    }

    void GotAction(Entity ent, EntityAction action)
    {
        enabled = true;
        timer = _time;
    }

    void LostAction(Entity ent, EntityAction action)
    {
        enabled = false;

        // The timer keeps going below zero while stats are active, so diff can exceed _time: with
        // _time 5 and timer -2, diff is 7 and the stat is RoundToInt(7 * 10) = 70.
        float diff = _time - timer;

        if(hasStats && _statResult != null && diff > _minStatTime)
        {
            GameStatListener.Instance.PushStat(_statResult, new GameStatListener.StatData(Mathf.RoundToInt(diff * _statMultiplier)));
        }
    }

    void SimpleCleanup()
    {
        if (_target != null)
        {
            _target.OnFired -= GotAction;
            _target.OnStopped -= LostAction;
        }
    }

    void Awake()
    {
        enabled = false;

        hasStats = GameStatListener.Instance.IsActive;

        bool shouldLoad = AchievementListener.Instance.IsActive;

        if(shouldLoad || hasStats)
        {
            _target.OnFired += GotAction;
            _target.OnStopped += LostAction;
        }

        clearedAch = !shouldLoad;
    }

    void OnDestroy()
    {
        SimpleCleanup();
    }
}
