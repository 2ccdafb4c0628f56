/*
 * Holds one trace result: a point, a normal, a float t and the BC_Collider it refers to.
 */
using UnityEngine;

public struct BC_TraceHit {
    public Vector3 point;
    public Vector3 normal;
    public float t;
    public BC_Collider collider;

    public BC_TraceHit(Vector3 point, Vector3 normal, float t, BC_Collider collider) { 
        this.point = point;
        this.normal = normal;
        this.t = t;
        this.collider = collider;
    }
}
