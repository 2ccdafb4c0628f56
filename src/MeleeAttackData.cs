/*
 * Asset holding one MeleeAttack.AttackData set in the inspector and exposed read-only.
 */
using UnityEngine;

[PersistentScriptableObject]
public class MeleeAttackData : ScriptableObject {
  [SerializeField]
  private MeleeAttack.AttackData _data;

  public MeleeAttack.AttackData Data {
    get {
      return _data;
    }
  }
}
