/*
 * Plays a visual effect at the hit point for each hit the owner takes. The effect is chosen from
 * the damage type that dealt the most positive damage, looking it up in a per-element table and
 * falling back to a base effect. A separate clank effect plays when the hit carries damage entries
 * but none is positive. Either effect is spawned through EffectFactory with the hit's point and
 * normal and the owner's graphics and sound context.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Entity/Hittable/Hit effectable")]
public class HitEffectable : EntityHitListener
{
    [System.Serializable]
    public class ElementEffect {
        public BaseQuickEffect effect;
        public DamageType element;
    }

    [System.Serializable]
    public class ElementSounds {
        public SoundClip sound;
        public DamageType element;
    }
    
    [SerializeField]
    BaseQuickEffect _baseEffect;

    [SerializeField]
    ElementEffect[] _elementEffect;

    [SerializeField]
    BaseQuickEffect _clankEffect;

    /// <summary>
    /// Keeps the first entry with the strictly largest positive damage, so ties keep the earlier
    /// entry. For damages 0, 2, 2 the second entry wins. If no entry exceeds zero, or the winning
    /// entry has a null type, it returns false.
    /// </summary>
    static bool GetHighestDamage(HitData.DamageInstance.Data[] data, out DamageType type, out float dmg){
        dmg = 0;
        type = null;
        for(int i = 0; i < data.Length; i ++){
            if(data[i].damage > dmg){
                dmg = data[i].damage;
                type = data[i].type;
            }
        }

        return type != null;
    }

    /// <summary>
    /// Returns the effect of the first matching element entry, or the fallback if no entry matches
    /// or the array is null.
    /// </summary>
    static BaseQuickEffect GetEffectForElement(DamageType el, ElementEffect[] effects, BaseQuickEffect fallback){
        
        if(effects != null){
            for(int i = 0; i < effects.Length; i ++){
                if(effects[i].element == el){
                    return effects[i].effect;
                }
            }
        }

        return fallback;
    }

    /// <summary>
    /// Returns the sound of the first entry whose element matches, or null if none matches.
    /// </summary>
    static SoundClip GetElementSound(DamageType el, ElementSounds[] sounds){
        if(sounds != null){
            for(int i = 0; i < sounds.Length; i ++){
                if(sounds[i].element == el){
                    return sounds[i].sound;
                }
            }
        }

        return null;
    }

    public override bool HandleHit(ref HitData data, ref HitResult inResult)
    {
        float dmg;
        DamageType type;
        bool hasType = GetHighestDamage(data.GetDamageData(), out type, out dmg);

        if(hasType){
            var effect = GetEffectForElement(type, _elementEffect, _baseEffect);
            if(effect != null){
                BaseQuickEffect.EffectData effectData = new BaseQuickEffect.EffectData();
                effectData.pos = data.Point;
                effectData.normal = data.Normal;
                effectData.power = 0.25f;
                effectData.graphics = owner.RealGraphics;
                effectData.sndContext = owner.SoundContext;
                EffectFactory.Instance.PlayQuickEffect(effect, effectData);
            }
        }else{
            // No positive damage: entries that are all zero or negative give the clank effect,
            // while a hit with no entries plays nothing.
            if(data.GetDamageData().Length > 0 && _clankEffect != null){
                BaseQuickEffect.EffectData effectData = new BaseQuickEffect.EffectData();
                effectData.pos = data.Point;
                effectData.normal = data.Normal;
                effectData.power = 0.25f;
                effectData.graphics = owner.RealGraphics;
                effectData.sndContext = owner.SoundContext;
                EffectFactory.Instance.PlayQuickEffect(_clankEffect, effectData);
            }
        }

        // Returns true on every path, whether or not an effect played.
        return true;
    }
}
