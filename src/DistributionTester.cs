using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[ExecuteInEditMode]
public class DistributionTester : MonoBehaviour {
    [SerializeField]
    Bounds _size = new Bounds();
    [SerializeField]
    int _points = 10;
    [SerializeField]
    Transform _pos;
    List<Vector3> points;

    /// <summary>
    /// A uniform random point inside the local bounds, converted to world space through this
    /// transform.
    /// </summary>
    Vector3 LinearRand() {
        Vector3 minSum = _size.min, d = _size.max - minSum, res = minSum;
        res.x = minSum.x + Random.value * d.x;
        res.y = minSum.y + Random.value * d.y;
        res.z = minSum.z + Random.value * d.z;
        return transform.TransformPoint(res);
    }

    static float RandValue(float d, float l) {
        float f = Mathf.Clamp(d / l, -1f, 1f) * .5f + .5f;
        float r = Random.value;
        if (r - f > 0) {
            r = r * .5f + .5f;
        }
        else {
            r *= .5f;
        }
        return r;
    }

    /// <summary>
    /// Determine if two points are within half the distance of each other on the x and z axes
    /// </summary>
    /// <param name="A">vector one</param>
    /// <param name="B">vector two</param>
    /// <param name="d">distance to use</param>
    /// <returns>true if the point is too close to the other</returns>
    static bool InDist(Vector3 A, Vector3 B, float d) {
        // y is ignored; only x and z are compared.
        return Mathf.Abs(A.x - B.x) < d * .5f && Mathf.Abs(A.z - B.z) < d * .5f;
    }

    /// <summary>
    /// Get the next point to distribute
    /// </summary>
    /// <param name="P">point used</param>
    /// <returns>next point</returns>
    Vector3 GetPoint(Vector3 P) {
        // At most 10 draws in total. If every draw lands near P, the last one is kept anyway. d is
        // 0.75 to 1 times the bounds' half-diagonal.
        Vector3 R = LinearRand();
        int I = 10;
        float d = Random.Range(.75f, 1f) * _size.extents.magnitude;
        while (InDist(P, R, d) && --I > 0) {
            R = LinearRand();
        }
        return R;
    }

    /// <summary>
    /// generate the points to use
    /// </summary>
    /// <param name="P">point to distribute around</param>
    /// <returns>generated points</returns>
    List<Vector3> GeneratePoints(Vector3 P) {
        List<Vector3> list = new List<Vector3>(_points);
        // The pre-decrement yields _points - 1 points, so _points of 10 gives 9.
        int cnt = _points;
        while (--cnt > 0) {
            list.Add(GetPoint(P));
        }
        return list;
    }

    /// <summary>
    /// Runs in edit mode as well, so the points are redrawn at random on every update.
    /// </summary>
    void Update() {
        if (_pos != null) {
            points = GeneratePoints(_pos.position);
        }
    }

    private void OnDrawGizmos() {
        if (points != null && _pos != null) {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(_pos.position, .1f);

            Gizmos.color = Color.blue;
            for (int i = 0; i < points.Count; i++) {
                Gizmos.DrawSphere(points[i], .1f);
            }

            Gizmos.color = Color.magenta;
            // Set last because the bounds are local; the spheres above are drawn in world space.
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawWireCube(_size.center, _size.size);
        }
    }
}
