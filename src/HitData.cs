/*
 * Describes a single hit: where it landed, which component dealt it, and the damage it carries.
 * Serialized BaseDamage templates hold typed damage, status chances and crits, and each becomes a
 * mutable DamageInstance when a HitData is built. Modifiers then Combine further templates into
 * the instance, scale or offset its damage, and retag it. DamageInstance keeps a snapshot of each
 * entry's damage, so a canceled hit can be restored with Reset and reused. HitData and
 * DamageInstance are structs that hold arrays, so copies share those arrays until a Combine
 * replaces them, and mutating methods must run on the stored value or through ref.
 */
using System;
using UnityEngine;

/** Defines one hit. */
public struct HitData {
  /// <summary>
  /// A serialized damage template whose three lists may each be null or empty; the Has* properties
  /// treat both cases alike.
  /// </summary>
  [Serializable]
  public class BaseDamage {
    [Serializable]
    public class Data {
      public DamageType type;
      public float damage;
    }
    [Serializable]
    public class StatusData {
      public StatusType type;
      public float chance;
    }
    [Serializable]
    public class CritData {
      public DamageType dmgType;
      public float damage;
      public float chance;
      public float maxHp;
    }
    public Data[] data;
    public StatusData[] statusData;
    public CritData[] critData;
    public string srcTag;
    public bool cancelKnockback;

    public bool HasDmgData {
      get {
        return data != null && data.Length > 0;
      }
    }
    public bool HasStatusData {
      get {
        return statusData != null && statusData.Length > 0;
      }
    }
    public bool HasCritData {
      get {
        return critData != null && critData.Length > 0;
      }
    }
    /// <summary>
    /// True only when all three lists are null or empty; a srcTag or cancelKnockback on its own
    /// does not make the template non-empty.
    /// </summary>
    public bool IsEmpty {
      get {
        return !HasDmgData && !HasStatusData && !HasCritData;
      }
    }

    public DamageInstance Instantiate() {
      return new DamageInstance(this);
    }

    /// <summary>
    /// True when any instance entry has the same type as any template entry and at least that
    /// entry's damage, so template damages act as minimum thresholds. For example, template {Fire
    /// 5} matches {Fire 7} but not {Fire 4} or {Ice 9}. A null argument, or a template with no
    /// damage entries, returns matchEmpty without searching.
    /// </summary>
    public static bool Matches(BaseDamage dmg, DamageInstance.Data[] data, bool matchEmpty) {
      if(dmg == null || data == null || dmg.data == null || dmg.data.Length == 0) return matchEmpty;
      for(int i = 0; i < data.Length; ++i) {
        for(int j = 0; j < dmg.data.Length; ++j) {
          BaseDamage.Data bDataCheck = dmg.data[j];
          if(data[i].type == bDataCheck.type && data[i].damage >= bDataCheck.damage) return true;
        }
      }
      return false;
    }
  }
  /// <summary>
  /// The per-hit copy of a template, built in fresh arrays so that changes never reach the
  /// BaseDamage.
  /// </summary>
  public struct DamageInstance {
    public struct Data {
      public DamageType type;
      public float damage;

      public Data(BaseDamage.Data data) {
        type = data.type;
        damage = data.damage;
      }
      /// <summary>
      /// Restores only the damage from the template and leaves the type unchanged.
      /// </summary>
      public void Reset(BaseDamage.Data data) {
        damage = data.damage;
      }
    }
    public struct StatusData {
      public StatusType type;
      public float chance;

      public StatusData(BaseDamage.StatusData data) {
        type = data.type;
        chance = data.chance;
      }
    }
    public struct CritData {
      public DamageType dmgType;
      public float damage;
      public float chance;
      public float maxHp;

      public CritData(BaseDamage.CritData data) {
        dmgType = data.dmgType;
        damage = data.damage;
        chance = data.chance;
        maxHp = data.maxHp;
      }
    }
    public DamageInstance.Data[] data;
    public DamageInstance.StatusData[] statusData;
    public DamageInstance.CritData[] critData;
    public string srcTag;
    public bool cancelKnockback;

    /// <summary>
    /// Snapshot of data[i].damage, indexed like data, which Reset copies back.
    /// </summary>
    private float[] baseDamage;

    /// <summary>
    /// Expects all three template arrays to be non-null; the snapshot is taken from the copied
    /// damages.
    /// </summary>
    public DamageInstance(BaseDamage dmg) {
      data = new Data[dmg.data.Length];
      statusData = new StatusData[dmg.statusData.Length];
      critData = new CritData[dmg.critData.Length];
      baseDamage = new float[data.Length];
      srcTag = dmg.srcTag;
      cancelKnockback = dmg.cancelKnockback;
      for(int i = 0; i < data.Length; ++i) {
        data[i] = new Data(dmg.data[i]);
        baseDamage[i] = data[i].damage;
      }
      for(int i = 0; i < statusData.Length; ++i) {
        statusData[i] = new StatusData(dmg.statusData[i]);
      }
      for(int i = 0; i < critData.Length; ++i) {
        critData[i] = new CritData(dmg.critData[i]);
      }
    }

    /// <summary>
    /// Makes the current damages the new restore point, reallocating the snapshot when data has
    /// changed length.
    /// </summary>
    public void ResetBase() {
      if(baseDamage.Length != data.Length) baseDamage = new float[data.Length];
      for(int i = data.Length - 1; i >= 0; --i) {
        baseDamage[i] = data[i].damage;
      }
    }
    /// <summary>
    /// Undoes every damage change made since construction or the last ResetBase.
    /// </summary>
    public void Reset() {
      for(int i = data.Length - 1; i >= 0; --i) {
        data[i].damage = baseDamage[i];
      }
    }
  }

  private Vector3 point, normal;
  private DamageInstance dmg;
  private Component attacker;

  /** constructor for ease of use. */
  public HitData(Vector3 P, Vector3 N, Component attacker, BaseDamage dmg) {
    point = P; normal = N;
    // Instantiate copies the template, so later changes to this hit leave the BaseDamage
    // untouched.
    this.dmg = dmg.Instantiate();
    this.attacker = attacker;
  }

  public Vector3 Point {
    get {
      return point;
    }
  }
  public Vector3 Normal {
    get {
      return normal;
    }
  }
  public Component Attacker {
    get {
      return attacker;
    }
  }

  /// <summary>
  /// Returns the live arrays, not copies, so editing an element changes this hit's damage; on a
  /// default HitData these arrays are null.
  /// </summary>
  public DamageInstance.Data[] GetDamageData() {
    return dmg.data;
  }
  public DamageInstance.StatusData[] GetStatusData() {
    return dmg.statusData;
  }
  public DamageInstance.CritData[] GetCritData() {
    return dmg.critData;
  }
  public string SrcTag {
    get {
      return dmg.srcTag;
    }
  }
  public bool CancelKnockback {
    get {
      return dmg.cancelKnockback;
    }
  }

  /// <summary>
  /// Counts the entries of l0 whose type appears nowhere in l1, which is how many slots a merge
  /// must append. Duplicates in l0 each count, so l0 {Fire, Ice, Ice} against l1 {Fire} gives 2.
  /// </summary>
  private static int ExpandList(BaseDamage.Data[] l0, DamageInstance.Data[] l1) {
    int toAdd = 0;
    for(int i = l0.Length - 1; i >= 0; --i) {
      bool found = false;
      for(int j = l1.Length - 1; j >= 0; --j) {
        if(l0[i].type == l1[j].type) {
          found = true; break;
        }
      }
      if(!found) toAdd++;
    }
    return toAdd;
  }
  private static int ExpandList(BaseDamage.StatusData[] l0, DamageInstance.StatusData[] l1) {
    int toAdd = 0;
    for(int i = l0.Length - 1; i >= 0; --i) {
      bool found = false;
      for(int j = l1.Length - 1; j >= 0; --j) {
        if(l0[i].type == l1[j].type) {
          found = true; break;
        }
      }
      if(!found) toAdd++;
    }
    return toAdd;
  }
  /// <summary>
  /// First adds template damage onto existing entries of the same type, clamped at 0, then appends
  /// entries for types not yet present. For example, {Fire 3} plus template {Fire -5, Ice 2}
  /// becomes {Fire 0, Ice 2}.
  /// </summary>
  private void CombineDamage(BaseDamage inDmg) {
    BaseDamage.Data[] baseData = inDmg.data;
    DamageInstance.Data[] instData = dmg.data;
    for(int i = 0; i < instData.Length; ++i) {
      DamageInstance.Data data = instData[i];
      for(int j = 0; j < baseData.Length; ++j) {
        if(data.type == baseData[j].type) {
          data.damage = Mathf.Max(0f, data.damage + baseData[j].damage);
        }
      }
      // The write-back is needed because data is a struct copy of the element.
      instData[i] = data;
    }
    int toAdd = ExpandList(baseData, instData);
    if(toAdd > 0) {
      dmg.data = new DamageInstance.Data[instData.Length + toAdd];
      for(int i = 0; i < instData.Length; ++i) {
        dmg.data[i] = instData[i];
      }
      int N = instData.Length;
      for(int i = 0; i < baseData.Length; ++i) {
        bool found = false;
        // Checks against the old array, as ExpandList did, so exactly toAdd entries are written
        // and N ends at the new length.
        for(int j = 0; j < instData.Length; ++j) {
          if(baseData[i].type == instData[j].type) {
            found = true; break;
          }
        }
        if(!found) dmg.data[N++] = new DamageInstance.Data(baseData[i]);
      }
      // Resizes the snapshot to the grown array and records the merged damages as the restore
      // point.
      dmg.ResetBase();
    }
  }
  /// <summary>
  /// Same-type chances combine as independent odds, 1-(1-a)(1-b): 0.5 and 0.5 give 0.75, and a
  /// chance of 1 stays 1. Missing types are appended as in CombineDamage; statuses have no
  /// snapshot, so no ResetBase follows.
  /// </summary>
  private void CombineStatuses(BaseDamage inDmg) {
    BaseDamage.StatusData[] baseData = inDmg.statusData;
    DamageInstance.StatusData[] instData = dmg.statusData;
    for(int i = 0; i < instData.Length; ++i) {
      DamageInstance.StatusData data = instData[i];
      for(int j = 0; j < baseData.Length; ++j) {
        if(data.type == baseData[j].type) {
          data.chance = 1f - (1f - data.chance) * (1f - baseData[j].chance);
        }
      }
      instData[i] = data;
    }
    int toAdd = ExpandList(baseData, instData);
    if(toAdd > 0) {
      dmg.statusData = new DamageInstance.StatusData[instData.Length + toAdd];
      for(int i = 0; i < instData.Length; ++i) {
        dmg.statusData[i] = instData[i];
      }
      int N = instData.Length;
      for(int i = 0; i < baseData.Length; ++i) {
        bool found = false;
        for(int j = 0; j < instData.Length; ++j) {
          if(baseData[i].type == instData[j].type) {
            found = true; break;
          }
        }
        if(!found) dmg.statusData[N++] = new DamageInstance.StatusData(baseData[i]);
      }
    }
  }
  public void CombineCrits(BaseDamage inDmg) {
    // We simply always add crits, as those probably shouldnt share the same status

    DamageInstance.CritData[] instData = dmg.critData;
    // new crit data
    BaseDamage.CritData[] baseData = inDmg.critData;

    // The new array is the old length plus the template length, and existing entries keep their
    // indices.
    int newLength = instData.Length + inDmg.critData.Length;
    DamageInstance.CritData[] newCritData = new DamageInstance.CritData[newLength];
    for(int i = 0; i < instData.Length; ++i) {
      newCritData[i] = instData[i];
    }

    int n = instData.Length;
    for(int i = 0; i < baseData.Length; ++i) {
      newCritData[n++] = new DamageInstance.CritData(baseData[i]);
    }
    dmg.critData = newCritData;
  }

  /// <summary>
  /// Each part merges only when the template has entries for it, which also keeps the helpers away
  /// from null template arrays.
  /// </summary>
  public void Combine(BaseDamage inDmg) {
    if(inDmg.HasDmgData) CombineDamage(inDmg);
    if(inDmg.HasStatusData) CombineStatuses(inDmg);
    if(inDmg.HasCritData) CombineCrits(inDmg);
  }

  /// <summary>
  /// With roundUp, each entry becomes the ceiling of damage times mul, so 3 × 1.5 = 4.5 becomes 5;
  /// otherwise the raw product is kept. The result becomes the new Reset point.
  /// </summary>
  public void MultiplyDamage(float mul, bool roundUp = true) {
    DamageInstance.Data[] dataList = dmg.data;
    if(roundUp) {
      for(int i = dataList.Length - 1; i >= 0; --i) {
        dataList[i].damage = Mathf.Ceil(dataList[i].damage * mul);
      }
    }
    else {
      for(int i = dataList.Length - 1; i >= 0; --i) {
        dataList[i].damage *= mul;
      }
    }
    dmg.ResetBase();
  }

  /// <summary>
  /// Adds value to every entry and clamps at min, so 2 + (-5) with min 0 gives 0; the result
  /// becomes the new Reset point.
  /// </summary>
  public void AddDamage(float value, float min = 0) {
    DamageInstance.Data[] dataList = dmg.data;
    for(int i = dataList.Length - 1; i >= 0; --i) {
      dataList[i].damage = Mathf.Max(min, dataList[i].damage + value);
    }
    dmg.ResetBase();
  }

  /// <summary>
  /// Each entry is checked on its own rather than summed, and an empty list gives false.
  /// </summary>
  public bool IsDamageMoreThan(float v) {
    for(int i = 0; i < dmg.data.Length; ++i) {
      if(dmg.data[i].damage > v) return true;
    }
    return false;
  }

  public void SetSrcTag(string tag) {
    dmg.srcTag = tag;
  }
  public void SetSrcTagIfEmpty(string tag) {
    // Null and empty both count as unset.
    if(string.IsNullOrEmpty(dmg.srcTag)) dmg.srcTag = tag;
  }

  /** Used to reset info but keep the contained informatoin, for if the data has been read */
  public void QuickReset(Vector3 P, Vector3 N) {
    // Damage stays as modified; only the position and normal change.
    point = P; normal = N;
  }

  /** Used to reset data if a hit has been canceled and we need to reuse hit data later */
  public void Reset(Vector3 P, Vector3 N) {
    point = P; normal = N;
    // Restores damages to the last snapshot, while status and crit lists keep anything Combine
    // added.
    dmg.Reset();
  }
}
