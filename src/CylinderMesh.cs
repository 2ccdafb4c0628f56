/*
 * Builds one side of a partial cylinder around the X axis into a VertListMesh on the same object.
 * The arc spans `_angle` degrees, is `_length` long, and is cut into quads that carry per-edge
 * normals and UVs. The component runs in edit mode but rebuilds only in Awake, through the Mesh
 * property, which fetches or adds the mesh component once. `_invert` flips the winding and the
 * normals so the surface faces inward.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CylinderMesh : MonoBehaviour {
    [SerializeField]
    private int _steps = 16;
    [SerializeField]
    private float _angle = 180f;
    [SerializeField]
    private float _radius = 1f;
    [SerializeField]
    private float _length = 1f;
    [SerializeField]
    private bool _invert;
    [SerializeField]
    private Vector2 _texX = Vector2.right;
    [SerializeField]
    private Vector2 _texY = Vector2.up;
    [SerializeField]
    private Vector2 _texO = Vector2.zero;
    /// <summary>
    /// Fetches or adds the VertListMesh and caches it in savedMesh, so ReuseMesh is set only when
    /// it is first fetched.
    /// </summary>
    private VertListMesh Mesh {
        get {
            if (this.savedMesh == null) {
                this.savedMesh = GameObjectUtility.GetOrAddComponent<VertListMesh>(base.gameObject);
                this.savedMesh.ReuseMesh = true;
            }

            return this.savedMesh;
        }
    }


    private void Awake() {
        RebuildMesh();
    }

    private void RebuildMesh() {
        var mesh = this.Mesh;
        mesh.Clear();
        // The angle is clamped to 0..360 and converted to radians. An angle of 0 makes every edge
        // coincide, which gives a degenerate strip.
        float arc = Mathf.Clamp(this._angle, 0f, 360f) * Mathf.Deg2Rad;
        Vector3 halfLength = Vector3.right * this._length * 0.5f;
        Vector3 up = Vector3.up * this._radius;
        Vector3 forward = Vector3.forward * this._radius;
        // At least 4 segments are used even when `_steps` is lower. With `_steps` 16 and `_angle`
        // 180, each quad spans 11.25 degrees and the fraction advances by 1/16.
        int segments = Mathf.Max(4, this._steps);
        float stepFraction = 1f / segments;
        Vector3 p = Vector3.zero;
        Vector3 p2 = Vector3.zero;
        Vector2 uv = Vector2.zero;
        Vector2 uv2 = Vector2.zero;
        Vector3 forw = Vector3.zero;
        // Makes segments+1 edges and segments quads. Edge 0 only seeds the previous values.
        for (int i = 0; i <= segments; i++) {
            float fraction = i * stepFraction;
            float angle = fraction * arc;
            // This is a point on the arc. It starts at +Z for angle 0 and turns toward +Y, and its
            // length equals `_radius`.
            Vector3 normal = Mathf.Cos(angle) * forward + Mathf.Sin(angle) * up;
            Vector3 left = normal - halfLength;
            Vector3 right = normal + halfLength;
            // V advances along `_texY` by the fraction, and the right edge is offset by `_texX`.
            // With the default settings, fraction 0.5 gives (0, 0.5) on the left edge and (1, 0.5)
            // on the right.
            Vector2 uvLeft = this._texO + this._texY * fraction;
            Vector2 uvRight = uvLeft + this._texX;
            if (i > 0) {
                if (this._invert) {
                    // Swapping the order of each edge's vertices reverses the winding, and the
                    // negated normals match the inward-facing side.
                    mesh.AddQuad(p2, p, right, left, -forw, -forw, -normal, -normal, uv2, uv, uvRight, uvLeft);
                } else {
                    mesh.AddQuad(p, p2, left, right, forw, forw, normal, normal, uv, uv2, uvLeft, uvRight);
                }
            }

            p = left;
            p2 = right;
            uv = uvLeft;
            uv2 = uvRight;
            forw = normal;
        }

        mesh.Flush();
        mesh.RecalcBounds();
    }


    private VertListMesh savedMesh;
}
