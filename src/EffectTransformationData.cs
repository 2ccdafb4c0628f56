/*
 * Maps effects to substitutes for two effect kinds, pooled quick effects and BaseEffect ones. Each
 * GetTransformed returns the mapped substitute or the input unchanged, and the static GetEffect
 * overloads also return the input when no data asset is given. Both lookups are built lazily from
 * the serialized pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[PersistentScriptableObject]
public class EffectTransformationData : ScriptableObject
{

    [Serializable]
    public class Data
    {
        public BaseQuickEffect from;
        public BaseQuickEffect to;
    }

    [SerializeField]
    private Data[] _transform;

    [Serializable]
    public class BaseData
    {
        public BaseEffect from;
        public BaseEffect to;
    }

    [SerializeField]
    private BaseData[] _baseTransform;

    private Dictionary<BaseQuickEffect, BaseQuickEffect> savedLookup;
    private Dictionary<BaseQuickEffect, BaseQuickEffect> Lookup
    {
      get
      {
        // Rebuilt whenever the count no longer matches the array length, as after entries are
        // added or removed; a pair changed in place at the same length is not picked up. Duplicate
        // from keys make Add throw.
        if (savedLookup == null || savedLookup.Count != _transform.Length)
        {
          savedLookup = new Dictionary<BaseQuickEffect, BaseQuickEffect>();
          for (int i = _transform.Length - 1; i >= 0; --i)
          {
            savedLookup.Add(_transform[i].from, _transform[i].to);
          }
        }
        return savedLookup;
      }
    }

    private Dictionary<BaseEffect, BaseEffect> savedBaseLookup;
    private Dictionary<BaseEffect, BaseEffect> BaseLookup
    {
        get
        {
            // Follows the same rebuild rule as Lookup, filled from the end of the array.
            if (savedBaseLookup == null || savedBaseLookup.Count != _baseTransform.Length)
            {
                savedBaseLookup = new Dictionary<BaseEffect, BaseEffect>();
                for (int i = _baseTransform.Length - 1; i >= 0; --i)
                    savedBaseLookup.Add(_baseTransform[i].from, _baseTransform[i].to);
            }
            return savedBaseLookup;
        }
    }

    public BaseQuickEffect GetTransformed(BaseQuickEffect effect)
    {
        var lut = Lookup;
        BaseQuickEffect subst;
        if (lut.TryGetValue(effect, out subst))
            return subst;
        return effect;
    }

    public BaseEffect GetTransformed(BaseEffect effect)
    {
        var lut = BaseLookup;
        BaseEffect subst;
        if (lut.TryGetValue(effect, out subst))
            return subst;
        return effect;
    }

    public static BaseQuickEffect GetEffect(EffectTransformationData data, BaseQuickEffect effect)
    {
        if (data != null)
            return data.GetTransformed(effect);
        return effect;
    }

    public static BaseEffect GetEffect(EffectTransformationData data, BaseEffect effect)
    {
        if (data != null)
            return data.GetTransformed(effect);
        return effect;
    }
}
