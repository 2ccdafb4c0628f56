using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hit points of an entity. Hits take their damage off the points; at none left the entity dies
/// once: the death listeners are told, the death animation and effects play, and after the death
/// time the die events get the position and the entity is taken out of play.
/// </summary>
public class Killable : EntityHitListener, IUpdatable {
    public delegate void DieEventFunc(Vector3 pos);

    /// <summary>
    /// How one death plays out. Fields left empty in the given data are taken from the killable's
    /// default death when inheriting; names are looked up in the killable's named values.
    /// </summary>
    public class DeathData {
        private KillableOverrideData.DeathData data;
        private KillableOverrideData.DeathData fallback;
        private Killable killable;

        public DeathData(KillableOverrideData.DeathData data, Killable killable, bool inherit) {
            this.data = data ?? new KillableOverrideData.DeathData();
            this.killable = killable;
            fallback = inherit && killable != null ? killable._deathData : null;
        }

        private T Pick<T>(T own, string ownName, T def, string defName) where T : Component {
            if (own != null) return own;
            T named = Lookup<T>(ownName);
            if (named != null || fallback == null) return named;
            if (def != null) return def;
            return Lookup<T>(defName);
        }

        private T Lookup<T>(string name) where T : Component {
            return killable != null && !string.IsNullOrEmpty(name) ? killable.GetNamedValue(name) as T : null;
        }

        public BaseQuickEffect DeathEffect {
            get { return Pick(data.deathEffect, data.deathEffectName, fallback != null ? fallback.deathEffect : null, fallback != null ? fallback.deathEffectName : null); }
        }

        public BaseQuickEffect StartDeathEffect {
            get { return Pick(data.startDeathEffect, data.startDeathEffectName, fallback != null ? fallback.startDeathEffect : null, fallback != null ? fallback.startDeathEffectName : null); }
        }

        public GameAction DeathAction {
            get { return Pick(data.deathAction, data.deathActionName, fallback != null ? fallback.deathAction : null, fallback != null ? fallback.deathActionName : null); }
        }

        public GameAction SignalAction {
            get { return data.signalAction != null || fallback == null ? data.signalAction : fallback.signalAction; }
        }

        public string DeathAnim {
            get { return !string.IsNullOrEmpty(data.deathAnim) || fallback == null ? data.deathAnim : fallback.deathAnim; }
        }

        public float DeathTime {
            get { return data.deathTime > 0 || fallback == null ? data.deathTime : fallback.deathTime; }
        }

        public TransformUpdater DeathTransformer {
            get { return data.deathTransformer != null || fallback == null ? data.deathTransformer : fallback.deathTransformer; }
        }

        public string DeathTag {
            get { return !string.IsNullOrEmpty(data.deathTag) || fallback == null ? data.deathTag : fallback.deathTag; }
        }
    }

    /// <summary>
    /// What the detailed death listeners get: the tag of the death that played.
    /// </summary>
    public class DetailedDeathData {
        public string deathTag;
    }

    [SerializeField]
    private float _maxHp = 3f;
    [SerializeField]
    private KillableOverrideData.DeathData _deathData;
    [SerializeField]
    private KillableOverrideData _overrides;
    [SerializeField]
    private KillableOverrideData.OverrideData[] _namedValues;

    private float currentHp;
    private bool dead;
    private bool dying;
    private float deathTimer;
    private DeathData currentDeath;
    private TransformUpdater.Updater transformer;
    private List<DieEventFunc> dieEvents = new List<DieEventFunc>();

    public float MaxHp {
        get { return _maxHp; }
    }

    public float CurrentHp {
        get { return currentHp; }
        set { currentHp = Mathf.Clamp(value, 0, _maxHp); }
    }

    public Component GetNamedValue(string name) {
        if (_namedValues != null) {
            for (int i = 0; i < _namedValues.Length; ++i) {
                if (_namedValues[i].name == name) {
                    return _namedValues[i].value;
                }
            }
        }
        return null;
    }

    protected override void DoEnable(Entity owner) {
        base.DoEnable(owner);
        currentHp = _maxHp;
    }

    protected override void DoActivate() {
        currentHp = _maxHp;
        dead = false;
        dying = false;
        transformer = null;
        dieEvents.Clear();
    }

    /// <summary>
    /// Takes the hit's damage, and crits that roll within their chance (a crit with maxHp set only
    /// while the points are at most that). A hit that kills sets died in the result.
    /// </summary>
    public override bool HandleHit(ref HitData data, ref HitResult inResult) {
        if (dead) {
            return true;
        }
        float damage = 0;
        HitData.DamageInstance.Data[] dmg = data.GetDamageData();
        if (dmg != null) {
            for (int i = 0; i < dmg.Length; ++i) {
                damage += dmg[i].damage;
            }
        }
        HitData.DamageInstance.CritData[] crits = data.GetCritData();
        if (crits != null) {
            for (int i = 0; i < crits.Length; ++i) {
                if ((crits[i].maxHp <= 0 || currentHp <= crits[i].maxHp) && Random.value < crits[i].chance) {
                    damage += crits[i].damage;
                }
            }
        }
        if (damage <= 0) {
            return true;
        }
        if (inResult.result == HitResult.ResultMode.Ignored) {
            inResult.result = HitResult.ResultMode.Normal;
        }
        currentHp = Mathf.Max(0, currentHp - damage);
        if (currentHp <= 0) {
            inResult.died = true;
            DeathData deathData = _overrides != null ? _overrides.GetData(this, dmg) : null;
            Die(deathData ?? new DeathData(_deathData, this, false));
        }
        return true;
    }

    /// <summary>
    /// Dies now, whatever the points, after taking damage off them (all of them with killAll).
    /// Without data the default death plays.
    /// </summary>
    public void ForceDeath(float damage, DeathData data, bool killAll) {
        if (dead) {
            return;
        }
        currentHp = killAll ? 0 : Mathf.Max(0, currentHp - damage);
        Die(data ?? new DeathData(_deathData, this, false));
    }

    /// <summary>
    /// Called with the position where the entity finally goes, once, at its next death.
    /// </summary>
    public void PushDieEvent(DieEventFunc func) {
        dieEvents.Add(func);
    }

    private void Die(DeathData data) {
        dead = true;
        dying = true;
        currentDeath = data;

        DetailedDeathData detailed = new DetailedDeathData();
        detailed.deathTag = data.DeathTag;
        owner.SignalDeath(detailed);

        Vector3 pos = owner.WorldPosition;
        if (data.SignalAction != null) {
            data.SignalAction.Execute(new GameAction.ActionData(pos, 1, owner, this));
        }
        if (data.StartDeathEffect != null) {
            EffectFactory.Instance.PlayQuickEffect(data.StartDeathEffect, pos, owner.ForwardVector, owner.SoundContext);
        }
        if (!string.IsNullOrEmpty(data.DeathAnim)) {
            owner.PlayAnimation(data.DeathAnim);
        }
        transformer = data.DeathTransformer != null ? data.DeathTransformer.MakeUpdater(owner.RealTransform) : null;
        // The death finishes in the next update at the earliest, so the other hit listeners of
        // this hit can still push die events.
        deathTimer = data.DeathTime;
    }

    private void FinishDeath() {
        dying = false;
        DeathData data = currentDeath;
        currentDeath = null;
        Vector3 pos = owner.WorldPosition;
        if (data.DeathEffect != null) {
            EffectFactory.Instance.PlayQuickEffect(data.DeathEffect, pos, owner.ForwardVector, owner.SoundContext);
        }
        if (data.DeathAction != null) {
            data.DeathAction.Execute(new GameAction.ActionData(pos, 1, owner, this));
        }
        List<DieEventFunc> events = new List<DieEventFunc>(dieEvents);
        dieEvents.Clear();
        for (int i = 0; i < events.Count; ++i) {
            events[i](pos);
        }
        owner.Deactivate();
    }

    void IUpdatable.UpdateObject() {
        if (!dying) {
            return;
        }
        deathTimer -= Time.deltaTime;
        bool transformed = transformer == null || transformer.Update();
        if (deathTimer <= 0 && transformed) {
            FinishDeath();
        }
    }
}
