/*
 * Unlocks an achievement the first time the owning entity takes a hit carrying any damage type
 * listed in _types. It hooks into the entity's EntityHittable as a hit listener with priority
 * _hitPrio, and only when achievements are active.
 */
using UnityEngine;

/// <summary>
/// When an entity is hit by a certain damage type, the achievement will be unlocked
/// </summary>
public class AchievementEntityHit : EntityComponent, HittableObjectData.IHitListener
{
    [SerializeField] AchievementId _result;
    [SerializeField] int _hitPrio;
    [SerializeField] DamageType[] _types;

    EntityHittable hittable;

    bool HittableObjectData.IHitListener.HandleHit(ref HitData data, ref HitResult inResult)
    {
        var damages = data.GetDamageData();

        for(int i = damages.Length - 1; i >= 0; i--)
        {
            // A single matching damage entry is enough, so the loop stops at the first match.
            if (System.Array.IndexOf(_types, damages[i].type) != -1)
            {
                Unlock();
                break;
            }
        }

        // The return value is the same whether or not a match was found.
        return true;
    }

    int HittableObjectData.IHitListener.Priority
    {
        get
        {
            return _hitPrio;
        }
    }

    protected override void DoEnable(Entity owner)
    {
        if(AchievementListener.Instance.IsActive)
        {
            // hittable stays null when achievements are inactive, which makes activation and
            // deactivation do nothing.
            hittable = owner.GetOrAddEntityComponent<EntityHittable>();
        }
    }

    protected override void DoActivate()
    {
        if(hittable != null)
        {
            hittable.RegisterListener(this);
        }
    }

    protected override void DoDeactivate()
    {
        if(hittable != null)
        {
            hittable.UnregisterListener(this);
        }
    }

    void Unlock()
    {
        // Unregistering here stops any further hits from being checked after the unlock.
        hittable.UnregisterListener(this);

        AchievementListener.Instance.UnlockAchievement(_result);
    }
}
