/*
 * Each frame rebuilds _mesh with one ball at this object and one at each point. All positions are
 * fitted into a box: each is mapped into a 0-to-1 range around the box center, then the mesh is
 * moved to that center and scaled to the box size.
 */
using UnityEngine;

public class MCMeshTester : MonoBehaviour {
    [SerializeField]
    MCMesh _mesh;
    [SerializeField]
    Transform[] _points;
    [SerializeField]
    float _str = .1f, _subtract = 1f;

    // Update is called once per frame
    void Update () {
        if(_mesh != null) {
            _mesh.Reset();
            Vector3 min = transform.position, max = min;
            if(_points != null) {
                for (int i = _points.Length - 1; i >= 0; i--) {
                    Vector3 v = _points[i].position;
                    min = Vector3.Min(min, v);
                    max = Vector3.Max(max, v);
                }
            }
            Vector3 center = (max + min) * .5f;
            // Clamping each axis to at least 1 keeps the box nonzero even when every point shares
            // a coordinate.
            Vector3 size = Vector3.Max(max - min, Vector3.one);
            Vector3 scale = MathUtility.InvVec(size) * .5f;
            _mesh.AddBall(MathUtility.CompMul(transform.position - center, scale) + Vector3.one * .5f, _str, _subtract);
            if (_points != null) {
                for (int i = _points.Length - 1; i >= 0; i--) {
                    _mesh.AddBall(MathUtility.CompMul(_points[i].position - center, scale) + Vector3.one * .5f, _str, _subtract);
                }
            }
            _mesh.Render();
            _mesh.transform.position = center;
            _mesh.transform.localScale = size;
        }
	}
}
