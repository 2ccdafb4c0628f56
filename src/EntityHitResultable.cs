/*
 * When a hit's damage passes the filter, overwrites parts of the shared HitResult, namely the
 * result mode, the knockback and named data keys, as selected by the flags in _setMode.
 */
using System;
using UnityEngine;

[AddComponentMenu("Ittle 2/Entity/Hittable/Entity Hit Resultable")]
public class EntityHitResultable : EntityHitListener {
  [Flags] public enum Mode {
    None = 0,
    HitMode = 1 << 0,
    HitVar = 1 << 1,
    HitKnockback = 1 << 2,
  }
  
  [Serializable] private class VarData {
    public string name = string.Empty;
    public int value;
  }

  [SerializeField][BitMask(typeof(Mode))] private Mode _setMode;
  [SerializeField] private HitResult.ResultMode _mode;
  [SerializeField] private float _knockback;
  [SerializeField] private VarData[] _vars;
  [SerializeField] private DamageType[] _damageTypes;
  [SerializeField] private bool _anyDamage = true;
  

  private static bool ContainsElement(DamageType t, DamageType[] els) {
    for (int i = 0; i < els.Length; ++i) if (els[i] == t) return true;
    return false;
  }
  
  /// <summary>
  /// With _anyDamage every hit matches; otherwise a hit matches when any damage instance's type is
  /// in _damageTypes, so empty damage data never matches.
  /// </summary>
  private bool MatchesData(HitData.DamageInstance.Data[] data) {
    if (_anyDamage) return true;
    
    for (int i = data.Length - 1; i >= 0; --i) {
      if (ContainsElement(data[i].type, _damageTypes)) return true;
    }
    
    return false;
  }

  public override bool HandleHit(ref HitData data, ref HitResult inResult) {
    if (MatchesData(data.GetDamageData())) {
      if ((_setMode & Mode.HitMode) != 0) inResult.result = _mode;
      if ((_setMode & Mode.HitKnockback) != 0) inResult.knockback = _knockback;
      if ((_setMode & Mode.HitVar) != 0 && _vars != null) {
        for (int i = 0; i < _vars.Length; ++i) inResult.SetDataKey(_vars[i].name, _vars[i].value);
      }
    }
    // Returns true even without a match, so later listeners always run.
    return true;
  }
}
