/*
 * Unlocks an achievement when a room event activates or fires. During play it removes itself right
 * away if achievements are inactive.
 */
using UnityEngine;

/// <summary>
/// When this room event fires, the achievement will be unlocked
/// </summary>
public class AchievementRoomEventObserver : RoomEventObserver
{
    [SerializeField] AchievementId _result;
    [SerializeField] bool _unlockOnFast;

    void DoUnlock()
    {
        AchievementListener.Instance.UnlockAchievement(_result);
    }

    protected override void Awake()
    {
        // In the editor, base setup always runs, so the component stays usable outside play mode.
        if(Application.isPlaying)
        {
            if(AchievementListener.Instance.IsActive)
            {
                base.Awake();
            }
            else
            {
                Destroy(this);
            }
        }
        else
        {
            base.Awake();
        }
    }

    protected override void OnActivate(bool activate)
    {
        if(activate)
        {
            DoUnlock();
        }
    }

    protected override void OnFire(bool fast)
    {
        // Fast fires unlock only when _unlockOnFast is set.
        if (!fast || _unlockOnFast)
        {
            DoUnlock();
        }
    }
}
