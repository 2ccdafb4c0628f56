/*
 * Asset describing an area blast. Fire plays the main effect at the blast point and gathers
 * colliders with a box or sphere overlap on the caller's layers plus an extra mask. Each hit's
 * normal is then pointed from the struck object toward the blast centre, and an optional
 * per-target effect may play. Finally the base damage is scaled by power and adjusted by any local
 * modifiers, and every hit goes to AttackUtility.HandleHits with the owner excluded.
 */
using UnityEngine;
using System.Collections.Generic;

[PersistentScriptableObject]
public class Explosion : ScriptableObject
{
    [SerializeField]
    private bool _traceCube;
    [SerializeField]
    private float _radius = 1.0f;
    [SerializeField]
    private HitData.BaseDamage _damage;
    [SerializeField]
    private BaseQuickEffect _effect;
    [SerializeField]
    private BaseQuickEffect _hitEffect;
    [SerializeField]
    private LayerMask _addTraceLayer = new LayerMask();
    [SerializeField]
    private bool _hitEffectFromOrigin;
    [SerializeField]
    private bool _normalizeHitDir = true;

    /// <summary>
    /// From-origin mode flips direction and normal so they point from the blast outward, and places
    /// the effect at the blast centre; otherwise it sits at the target's transform position. The
    /// facing uses the normalized normal or the raw, unnormalized direction, depending on
    /// _normalizeHitDir.
    /// </summary>
    private void PlayHitEffect(Vector3 origin, Vector3 target, Vector3 dir, Vector3 normal, EffectFactory factory)
    {
        if (_hitEffectFromOrigin)
        {
            dir = -dir;
            normal = -normal;
        } else
        {
            origin = target;
        }
        BaseQuickEffect.EffectData effectData = new BaseQuickEffect.EffectData();
        effectData.normal = _normalizeHitDir ? normal : dir;
        effectData.pos = origin;
        effectData.power = 1.0f;
        factory.PlayQuickEffect(_hitEffect, effectData);
    }

    public void Fire(Vector3 P, int layer, Component owner, float power = 1.0f, EntityDataModifier localMods = null)
    {
        EffectFactory eff = EffectFactory.Instance;
        eff.PlayQuickEffect(_effect, P);
        List<BC_Collider> results;
        if (_traceCube)
        {
            // Box mode passes _radius on every axis as the size argument to OverlapBox.
            results = PhysicsUtility.OverlapBox(P, Vector3.one * _radius, layer | _addTraceLayer.value);
        } else
        {
            results = PhysicsUtility.OverlapSphere(P, _radius, layer | _addTraceLayer.value);
        }
        List < AttackUtility.HitInput > input = null;
        if (results.Count > 0)
        {
            // The shared normal given here is replaced for each hit in the loop below.
            input = AttackUtility.ConvertInput(results, P, Vector3.forward);
        }
        if (input != null)
        {
            for (int i = 0; i < input.Count; ++i)
            {
                AttackUtility.HitInput inp = input[i];
                Vector3 objPos = inp.gameObject.transform.position;
                // hitDir runs from the object's transform position to the blast point; a blast at
                // (0,0,0) and an object at (2,0,0) give (-2,0,0) and a normal of (-1,0,0).
                Vector3 hitDir = P - objPos;
                inp.normal = hitDir.normalized;
                // HitInput is a struct, so the edited copy must be written back into the list.
                input[i] = inp;
                if (_hitEffect != null)
                {
                    PlayHitEffect(P, objPos, hitDir, inp.normal, eff);
                }
            }
            // Damage is scaled by power before local modifiers run, so the modifiers see the
            // scaled value.
            HitData baseHit = new HitData(P, Vector3.zero, owner, _damage);
            baseHit.MultiplyDamage(power);
            if (localMods != null)
            {
                localMods.ModifyAttack(ref baseHit);
            }
            AttackUtility.HandleHits(input, owner, baseHit, null);
        }
    }
}
