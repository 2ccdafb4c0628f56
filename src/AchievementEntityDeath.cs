using UnityEngine;

/// <summary>
/// When an entity has a detailed death of a certain tag, the achievement will be unlocked
/// </summary>
public class AchievementEntityDeath : EntityComponent
{
    [SerializeField] AchievementId _result;
    [SerializeField] string _tag;

    void Unlock()
    {
        AchievementListener.Instance.UnlockAchievement(_result);
    }

    void GotDead(Entity ent, Killable.DetailedDeathData data)
    {
        // Exact string match against the death tag.
        if(_tag == data.deathTag)
        {
            Unlock();
        }
    }

    protected override void DoActivate()
    {
        // The handler is only attached when achievements are active. Deactivation removes it
        // either way.
        if(AchievementListener.Instance.IsActive)
        {
            owner.LocalEvents.DetailedDeathListener += GotDead;
        }
    }

    protected override void DoDeactivate()
    {
        owner.LocalEvents.DetailedDeathListener -= GotDead;
    }
}
