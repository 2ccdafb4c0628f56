/*
 * Each frame casts a cone from this object along its forward axis. It uses the bulged cone when
 * _bulge exceeds a small threshold, and sets Signal on every hit collider that has a TesterObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConeTraceTester : MonoBehaviour {
    [SerializeField]
    float _radius = 1f, _angle = 0.5f;
    [SerializeField]
    float _bulge = 0f;

    private void Update() {
        List<BC_TraceHit> hits;
        if (_bulge > 0.001f) {
            hits = PhysicsUtility.ConeBulgeTraceAll(transform.position, transform.forward, _radius, _angle, _bulge);
        }
        else {
            hits = PhysicsUtility.ConeTraceAll(transform.position, transform.forward, _radius, _angle);
        }
        for (int i = hits.Count - 1; i >= 0; i--) {
            TesterObject to = hits[i].collider.GetComponent<TesterObject>();
            if (to != null) {
                to.Signal = true;
            }
        }
    }
}
