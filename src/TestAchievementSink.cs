/*
 * Achievement sink that only logs each unlocked achievement's name, and a static Create method
 * that returns a new instance.
 */
using UnityEngine;

public class TestAchievementSink : AchievementListener.IAchievementSink
{
    void AchievementListener.IAchievementSink.Unlock(AchievementId id)
    {
        Debug.Log("Hello we unlocked " + id.name);
    }

    public static AchievementListener.IAchievementSink Create()
    {
        return new TestAchievementSink();
    }
}
