using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The damaging attack: at its time it hits every hittable in a cone in front of the entity, once
/// each. Hits are changed by the entity's attack modifiers first; a hit that lands plays the hit
/// effects and knocks an entity back by the result's knockback.
/// </summary>
public class MeleeAttack : Attack {
    [Serializable]
    public class AttackData {
        public HitData.BaseDamage damage;
        public float range = 1.5f;
        /// <summary>
        /// The whole width of the cone in degrees.
        /// </summary>
        public float angle = 120f;
        public LayerMask hitLayers = -1;
        public BaseQuickEffect hitEffect;
        public string attackType;
    }

    [SerializeField]
    private AttackData _data;
    [SerializeField]
    private MeleeAttackData _sharedData;

    private bool hitFlag;
    private Vector3 attackDir;

    private AttackData Data {
        get { return _sharedData != null ? _sharedData.Data : _data; }
    }

    public override string GetAttackTypeString() {
        return Data.attackType;
    }

    public override bool HitFlag {
        get { return hitFlag; }
    }

    public override void AttackStarted() {
        base.AttackStarted();
        hitFlag = false;
    }

    protected override void DoAttack(Vector3 dir, EntityAction.ActionData inData) {
        AttackData data = Data;
        dir.y = 0;
        attackDir = dir.sqrMagnitude > 0 ? dir.normalized : owner.ForwardVector;
        Vector3 P = owner.WorldTracePosition;
        List<BC_TraceHit> traces = PhysicsUtility.ConeTraceAll(P, attackDir, data.range,
            Mathf.Cos(data.angle * 0.5f * Mathf.Deg2Rad), data.hitLayers, true);
        List<AttackUtility.HitInput> hits = AttackUtility.ConvertInput(traces);

        HitData hit = new HitData(P, attackDir, owner, data.damage);
        owner.LocalMods.ModifyAttack(ref hit);
        AttackUtility.HandleHits(hits, owner, hit, OnHit);
    }

    private void OnHit(HitData data, HitResult result, Hittable hittable) {
        hitFlag = true;
        BaseQuickEffect.EffectData effectData = new BaseQuickEffect.EffectData();
        effectData.pos = data.Point;
        effectData.normal = data.Normal;
        effectData.sndContext = owner.SoundContext;
        if (Data.hitEffect != null) {
            EffectFactory.Instance.PlayQuickEffect(Data.hitEffect, effectData);
        }
        owner.LocalMods.PlayAdditionalEffect(effectData, EntityDataModifier.AdditionalEffectType.AttackHitEffect);

        Entity target = hittable.HitTarget as Entity;
        if (target != null && result.knockback != 0 && !data.CancelKnockback) {
            target.Knockback(attackDir * result.knockback);
        }
    }
}
