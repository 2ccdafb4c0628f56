using UnityEngine;

/// <summary>
/// Builds an open cylinder segment along local X, covering _angle degrees of arc. Normals point
/// outward unless _invert is set.
/// </summary>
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
        // Converted to radians and clamped, so the arc never wraps more than once.
        float num = Mathf.Clamp(this._angle, 0f, 360f) * 0.017453292f;
        Vector3 vector = Vector3.right * this._length * 0.5f;
        Vector3 vector2 = Vector3.up * this._radius;
        Vector3 vector3 = Vector3.forward * this._radius;
        // At least 4 segments. With _steps 16 and _angle 180, each segment spans 11.25 degrees.
        int num2 = Mathf.Max(4, this._steps);
        float num3 = 1f / num2;
        Vector3 p = Vector3.zero;
        Vector3 p2 = Vector3.zero;
        Vector2 uv = Vector2.zero;
        Vector2 uv2 = Vector2.zero;
        Vector3 forw = Vector3.zero;
        // Makes num2+1 edges and num2 quads. Edge 0 only seeds the previous values.
        for (int i = 0; i <= num2; i++) {
            float num4 = i * num3;
            float num5 = num4 * num;
            // The point on the arc runs from +Z toward +Y and is also passed as the normal.
            Vector3 vector4 = Mathf.Cos(num5) * vector3 + Mathf.Sin(num5) * vector2;
            Vector3 vector5 = vector4 - vector;
            Vector3 vector6 = vector4 + vector;
            // V runs along the arc scaled by _texY, and _texX spans the length.
            Vector2 vector7 = this._texO + this._texY * num4;
            Vector2 vector8 = vector7 + this._texX;
            if (i > 0) {
                if (this._invert) {
                    // Reverses winding and normals so the faces point inward.
                    mesh.AddQuad(p2, p, vector6, vector5, -forw, -forw, -vector4, -vector4, uv2, uv, vector8, vector7);
                } else {
                    mesh.AddQuad(p, p2, vector5, vector6, forw, forw, vector4, vector4, uv, uv2, vector7, vector8);
                }
            }

            p = vector5;
            p2 = vector6;
            uv = vector7;
            uv2 = vector8;
            forw = vector4;
        }

        mesh.Flush();
        mesh.RecalcBounds();
    }


    private VertListMesh savedMesh;
}
