/*
 * Asset listing death overrides, each pairing a damage template with death settings; GetData picks
 * the settings that apply to a given damage list.
 */
using System;
using UnityEngine;

[PersistentScriptableObject]
public class KillableOverrideData : ScriptableObject {
  [Serializable]
  public class OverrideData {
    public string name;
    public Component value;
	}
  [Serializable]
  public class DeathData {
    public BaseQuickEffect deathEffect;
    public BaseQuickEffect startDeathEffect;
    public string deathEffectName;
    public string startDeathEffectName;
    public string deathAnim;
    public float deathTime;
    public GameAction deathAction;
    public GameAction signalAction;
    public string deathActionName;
    public TransformUpdater deathTransformer;
    public string deathTag;
  }
  [Serializable]
  public class DeathOverride {
    public HitData.BaseDamage dmgMatch;
    public KillableOverrideData.DeathData data;
  }

  [SerializeField]
  private DeathOverride[] _overrides;

  /// <summary>
  /// Overrides are tried in array order, and the first whose dmgMatch Matches wins. Because
  /// matchEmpty is false, an override with no damage entries never applies, and null is returned
  /// when none match.
  /// </summary>
  public Killable.DeathData GetData(Killable killable, HitData.DamageInstance.Data[] dmgData) {
    for(int i = 0; i < _overrides.Length; ++i) {
      if(HitData.BaseDamage.Matches(_overrides[i].dmgMatch, dmgData, false)) {
        return new Killable.DeathData(_overrides[i].data, killable, false);
      }
    }
    return null;
  }
}
