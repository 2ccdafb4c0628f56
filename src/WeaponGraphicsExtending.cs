/*
 * A weapon graphic that slides out along a direction by a curve of the progress value t, and can
 * stretch a mesh back toward its resting point. DoSetup records the resting local position and the
 * extend direction rotated by the prefab's local rotation. UpdateGfx offsets the transform from
 * that resting position and passes the offset, scaled into the mesh's units, to StretchMesh.
 */
using UnityEngine;

public class WeaponGraphicsExtending : WeaponGraphics {
    [SerializeField]
    private AnimationCurve _extendCurve;
    [SerializeField]
    private StretchMesh _stretchMesh;
    [SerializeField]
    private Vector3 _extendForward = Vector3.up;
    private Vector3 basePos;
    private Vector3 extForw;
    protected override void DoSetup(Entity owner, Transform parent, Transform prefab) {
        this.basePos = base.transform.localPosition;
        // For example, `_extendForward` up with the prefab rotated 90 degrees about Z gives
        // extForw (-1, 0, 0).
        this.extForw = prefab.localRotation * this._extendForward;
    }


    protected override void DoActivate() {
        if (this._stretchMesh != null) {
            this._stretchMesh.Show(Vector3.zero, Vector3.zero);
        }
    }


    protected override void DoDeactivate() {
        if (this._stretchMesh != null) {
            this._stretchMesh.Hide();
        }
    }


    public override void UpdateGfx(float t) {
        Vector3 vector = this._extendCurve.Evaluate(t) * this.extForw;
        base.transform.localPosition = this.basePos + vector;
        if (this._stretchMesh != null) {
            Vector3 localScale = base.transform.localScale;
            Vector3 localScale2 = this._stretchMesh.transform.localScale;
            // Each axis is divided by this transform's scale times the mesh's scale. For example,
            // an offset of 1 with both scales at 2 becomes 0.25.
            vector.x /= localScale.x * localScale2.x;
            vector.y /= localScale.y * localScale2.y;
            vector.z /= localScale.z * localScale2.z;
            // The negated offset points from the mesh origin back toward the resting position.
            this._stretchMesh.UpdateStretch(Vector3.zero, -vector);
        }
    }
}
