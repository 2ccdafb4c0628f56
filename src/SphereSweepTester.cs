/*
 * Tests a sweep of a sphere of _radius from this object forward by _length against another
 * tester's sweep, keeping the hit point and normal from PhysicsUtility.SphereSweep. Update
 * computes both sweeps. Gizmos draw the spheres, a relative-motion view, and the end sphere red on
 * a hit or green otherwise.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SphereSweepTester : MonoBehaviour {
    [SerializeField]
    float _radius = .5f;
    [SerializeField]
    float _length;
    [SerializeField]
    SphereSweepTester _other;
    Vector3 P0, P1, B0, B1;
    Vector3 P, N;
    bool didHit;

    // Update is called once per frame
    void Update () {
        P0 = transform.position;
        P1 = P0 + transform.forward * _length;
        if (_other != null) {
            B0 = _other.transform.position;
            B1 = B0 + _other.transform.forward * _other._length;
            didHit = PhysicsUtility.SphereSweep(P0, P1, B0, B1, _radius, _other._radius, out P, out N);
        }
    }

    private void OnDrawGizmos() {
        if (!Application.isPlaying) {
            P0 = transform.position;
            P1 = P0 + transform.forward * _length;
        }
        
        Color Y = Color.yellow;
        Gizmos.color = Y;
        Gizmos.DrawSphere(P0, _radius);

        if (_other != null) {
            Color M = Color.magenta;
            M.a = .25f;
            Gizmos.color = M;
            Gizmos.DrawSphere(B0, _other._radius);
            Gizmos.DrawSphere(B1, _other._radius);
            M.a = 1f;
            Gizmos.color = M;
            // Relative space: the line traces the other sphere's start offset plus its motion
            // relative to this one, and the wire sphere of summed radii sits at the world origin;
            // with equal motions, dif is zero and the line is a single point.
            Vector3 off = B0 - P0;
            Vector3 dif = (B1 - B0) - (P1 - P0);



            Gizmos.DrawLine(off, off + dif);

            Gizmos.DrawWireSphere(Vector3.zero, _other._radius + _radius);
        }

        if (_other != null && didHit) {
            Color G = Color.green;
            G.a = .5f;
            Gizmos.color = G;

            Gizmos.DrawSphere(P, _radius);

            Vector3 offset = P - N * _radius;

            Gizmos.DrawLine(offset, offset - N * 1f);
            Color R = Color.red;
            R.a = .5f;
            Gizmos.color = R;

            Gizmos.DrawSphere(P1, _radius);
        }
        else {
            Color G = Color.green;
            G.a = .5f;
            Gizmos.color = G;
            Gizmos.DrawSphere(P1, _radius);

        }
    }
}
