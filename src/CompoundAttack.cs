/*
 * Runs several child attacks as one. Only children able to attack at start join the active set,
 * and show, hide, graphics, update and stop calls fan out to them. With _prioOnHitFlag, the first
 * child reporting a hit takes over updates alone.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Entity/Attacks/Compound")]
public class CompoundAttack : Attack {
    [SerializeField]
    private Attack[] _attacks;
	
    [SerializeField]
    private bool _prioOnHitFlag;
    
    private Attack[] activeAttacks;
    private Attack prioAttack;
	private int activeAttEnd;
	
    public override string GetAttackTypeString() {
        return string.Empty;
    }

    /// <summary>
    /// Requires every child to be able to attack, while AttackStarted later re-checks each one.
    /// </summary>
    public override bool CanAttack() {
        for (int i = 0; i < _attacks.Length; ++i) {
            if (!_attacks[i].CanAttack()) {
                return false;
            }
        }
        return true;
    }

    public override void ShowGraphics() {
        base.ShowGraphics();
		for (int i = 0; i < activeAttEnd; ++i) {
            activeAttacks[i].ShowGraphics();
        }
    }

    public override void HideGraphics() {
        base.HideGraphics();
        for (int i = 0; i < activeAttEnd; ++i) {
            activeAttacks[i].HideGraphics();
        }
    }

    public override void AttackStarted() {
        // Allocated once at full size; only the first activeAttEnd slots are valid for the current
        // attack.
        if (activeAttacks == null) {
            activeAttacks = new Attack[_attacks.Length];
        }
        
        int cur = 0;
        for (int i = 0; i < _attacks.Length; ++i) {
            if (_attacks[i].CanAttack()) {
                activeAttacks[cur++] = _attacks[i];
                // Children without spawned graphics of their own fall back to the compound's
                // through their Graphics getter.
                _attacks[i].SetGraphicsRef(Graphics);
                _attacks[i].AttackStarted();
            }
        }
        activeAttEnd = cur;
        
        prioAttack = null;
    }

    public override void AttackStopped(bool cancel, Vector3 dir, EntityAction.ActionData inData) {
        for (int i = 0; i < activeAttEnd; ++i) {
            activeAttacks[i].AttackStopped(cancel, dir, inData);
        }
    }
    
    public override void UpdateGraphics(float t) {
        base.UpdateGraphics(t);
        for (int i = 0; i < activeAttEnd; ++i) {
            activeAttacks[i].UpdateGraphics(t);
        }
    }

    public override void DoUpdate(float t, Vector3 dir, EntityAction.ActionData inData) {
        if (prioAttack != null) {
            prioAttack.DoUpdate(t, dir, inData);
            return;
        }
        for (int i = 0; i < activeAttEnd; ++i) {
            Attack att = activeAttacks[i];
            att.DoUpdate(t, dir, inData);
            // Children after the hitting one are not updated this frame. FlagAction marks the
            // others done, so neither DoUpdate nor AttackStopped fires their DoAttack later.
            if (_prioOnHitFlag && att.HitFlag) {
                prioAttack = att;
                
                for (int j = 0; j < activeAttEnd; ++j) {
                    if (j != i) {
                        activeAttacks[j].FlagAction();
                    }
                }
                break;
            }
        }
    }

    public override bool HitFlag {
        get {
            // True when any active child reports a hit, which lets a nested compound take priority
            // inside an outer one.
            for (int i = 0; i < activeAttEnd; ++i) {
                if(activeAttacks[i].HitFlag) {
                    return true;
                }
            }
            return false;
        }
    }
}
