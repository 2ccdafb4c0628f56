/*
 * On enable, starts each configured effect on this transform through EffectFactory, passing power
 * and whichever graphics reference is set, and plays an optional start effect. On disable, it
 * stops each pooled effect reference that is still valid and forgets them all.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Effected object")]
public class EffectedObject : MonoBehaviour
{
    [SerializeField]
    private float _power = 1;
    [SerializeField]
    private BaseQuickEffect _startEffect;
    [SerializeField]
    private BaseEffect[] _effects;
    [SerializeField]
    private RoomObjectGraphics _gfx;
    [SerializeField]
    private EntityGraphics _entGfx;

    List<PoolReference<BaseEffect>> effects;

    private IObjectGraphics GetGfx()
    {
        // Room graphics take priority; entity graphics are used only when the room graphics are
        // unset.
        if (_gfx != null)
            return _gfx;
        return _entGfx;
    }

    void OnEnable()
    {
        if (enabled)
        {
            if (effects == null)
                effects = new List<PoolReference<BaseEffect>>(_effects.Length);

            // make effects
            BaseEffect.EffectData data = new BaseEffect.EffectData();
            data.target = transform;
            data.power = _power;
            data.graphics = GetGfx();
            for (int i = 0; i < _effects.Length; ++i)
            {
                if (_effects[i] != null)
                    effects.Add(EffectFactory.Instance.CreateEffect(_effects[i], data));
            }
            if (_startEffect != null)
                EffectFactory.Instance.PlayQuickEffect(_startEffect, transform.position, transform.forward);
        }
    }

    void OnDisable()
    {
        if (effects != null)
        {
            for (int i = 0; i < effects.Count; ++i)
            {
                var eff = effects[i];
                // Only references still reporting IsValid are stopped; the list is cleared either
                // way, so the next enable starts from empty.
                if (eff.IsValid)
                    eff.Object.Stop();
            }
            effects.Clear();
        }
    }
}
