/*
 * Holds an MTD vector together with the BC_Collider an overlap result refers to.
 */
using UnityEngine;

public struct BC_OverlapHit {
    public Vector3 MTD;
    public BC_Collider collider;

    public BC_OverlapHit(Vector3 MTD, BC_Collider collider) {
        this.MTD = MTD;
        this.collider = collider;
    }
}
