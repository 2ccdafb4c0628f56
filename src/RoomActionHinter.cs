/*
 * Draws hint effects between this object and the triggers of a room action. When enabled it can
 * make itself hittable: a hit from the attacker named in _attackerName that carries damage of
 * _damageType plays a forward hint from here to the action's hint targets. On activation it
 * subscribes GotHint to the action's unfired triggers, and GotTrigger adds more triggers as the
 * action reports them. Each hint from one of those triggers plays a reverse effect from the
 * trigger back to this object. Deactivation unsubscribes them all and stops both running effects.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomActionHinter : RoomObjectComponent
{
    [SerializeField]
    RoomAction _action;
    [SerializeField]
    HintEffectOwner _prefab;
    [SerializeField]
    string _attackerName;
    [SerializeField]
    DamageType _damageType;
    [SerializeField]
    bool _isHittable = true;

    /// <summary>
    /// Running forward and reverse effects; each is stopped before it is replaced or on
    /// deactivation.
    /// </summary>
    HintEffectSystem.EffectTag currentHint;
    HintEffectSystem.ReverseEffectTag currentReverseHint;

    /// <summary>
    /// Triggers whose OnSendHint this component is subscribed to; built in DoActivate and grown in
    /// GotTrigger, so DoDeactivate can unsubscribe exactly the same set.
    /// </summary>
    List<RoomTrigger> currentTriggers;

    RoomAction.OnTriggerFunc catchTriggersFunc;

    Component GetHitTarget()
    {
        return this;
    }

    /// <summary>
    /// Every path returns Ignored, so the hit never affects this object; only the matching case
    /// attaches the hit data to the result. For example, an attacker with the configured name
    /// dealing two damage entries, one of them _damageType, shows the hint once and returns at that
    /// entry.
    /// </summary>
    HitResult HandleHit(HitData data)
    {
        if (data.Attacker != null && data.Attacker.name == _attackerName)
        {
            HitData.DamageInstance.Data[] damageData = data.GetDamageData();
            for (int i = 0; i < damageData.Length; ++i)
            {
                if (damageData[i].type == _damageType)
                {
                    ShowHint();
                    return new HitResult(HitResult.ResultMode.Ignored, false){hitData = data};
                }
            }
        }

        return new HitResult(HitResult.ResultMode.Ignored, false);
    }

    protected override void DoEnable(RoomObject owner)
    {
        // The method group is cached in a field so that DoDeactivate removes the same delegate
        // instance that DoActivate added.
        catchTriggersFunc = GotTrigger;

        if (_isHittable)
            Hittable.MakeHittable(gameObject, GetHitTarget, HandleHit);
    }

    protected override void DoActivate(LevelRoom room)
    {
        if (_action != null)
        {
            if (catchTriggersFunc != null)
                _action.OnGotTrigger += catchTriggersFunc;

            currentTriggers = _action.GetUnfiredTriggers();

            if (currentTriggers != null)
            {
                for (int i = currentTriggers.Count - 1; i >= 0; --i)
                {
                    RoomTrigger trig = currentTriggers[i];
                    if (trig != null)
                        trig.OnSendHint += GotHint;
                }
            }
        }
    }

    void GotTrigger(RoomAction action, RoomTrigger trigger)
    {
        // Triggers reported by PopulateHintList are added only if they are not already tracked, so
        // no trigger is subscribed twice.
        List<RoomTrigger> triggers = new List<RoomTrigger>();
        trigger.PopulateHintList(triggers);

        for (int i = triggers.Count - 1; i >= 0; --i)
        {
            RoomTrigger newTrig = triggers[i];

            if (!currentTriggers.Contains(newTrig))
            {
                currentTriggers.Add(newTrig);
                newTrig.OnSendHint += GotHint;
            }
        }
    }

    protected override void DoDeactivate(LevelRoom room)
    {
        if (_action != null && catchTriggersFunc != null)
        {
            _action.OnGotTrigger -= catchTriggersFunc;
        }

        if (currentHint != null)
            currentHint.Stop();
        currentHint = null;

        if (currentReverseHint != null)
            currentReverseHint.Stop();
        currentReverseHint = null;

        if (currentTriggers != null)
        {
            for (int i = currentTriggers.Count - 1; i >= 0; --i)
            {
                RoomTrigger trig = currentTriggers[i];
                if (trig != null)
                    trig.OnSendHint -= GotHint;
            }
        }
    }

    void GotHint(RoomTrigger trigger, Vector3 pos)
    {
        // The previous reverse effect is passed back in and replaced by whatever is returned, so
        // only one reverse effect is tracked at a time.
        currentReverseHint = HintEffectSystem.Instance.StartReverseEffect(pos, transform.position, _prefab, currentReverseHint);
    }

    public void ShowHint()
    {
        var targets = _action.GetHintTargets();

        // With no targets nothing changes, and any forward hint already running keeps playing.
        if (targets == null)
            return;

        if (currentHint != null)
            currentHint.Stop();

        currentHint = HintEffectSystem.Instance.StartEffect(transform.position, targets, _prefab);
    }
}
