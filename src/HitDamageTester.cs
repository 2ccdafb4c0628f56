/*
 * Handles a room hit by logging the target's name, the attacker and each damage amount with its
 * type, then returns true.
 */
using UnityEngine;

public class HitDamageTester : RoomHitListener {
    public override bool HandleHit(ref HitData data, ref HitResult inResult) {
        string str = name + " was hit by " + data.Attacker + "\nDATA:\n";
        HitData.DamageInstance.Data[] dat = data.GetDamageData();
        for(int i = 0; i < dat.Length; i++) {
            str += "  " + dat[i].damage + " " + dat[i].type + "\n";
        }
        Debug.Log(str);
        return true;
    }
}
