/*
 * Contract for placing an object over a screen target. The default SetTarget bakes the offset into
 * one fixed position rather than following the target.
 */
using UnityEngine;

public abstract class Positioner : MonoBehaviour {
    public abstract Vector2 RelativeScreenPos(Transform T, Vector3 P);
    public abstract void SetTargetPos(Vector3 worldPos, Vector2 screenSize, Vector3 screenOffset);
    public virtual void SetTarget(Transform target, Vector3 offset, Vector2 screenSize, Vector3 screenOffset) {
        SetTargetPos(target.position + offset, screenSize, screenOffset);
    }

}
