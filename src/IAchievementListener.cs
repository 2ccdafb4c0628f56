/*
 * Receives achievement unlocks by id and reports whether it is active.
 */
using UnityEngine;

public interface IAchievementListener
{
    void UnlockAchievement(AchievementId id);
    bool IsActive { get; }
}
