/*
 * Drives a tagged follow camera along a track defined by two transforms, once per frame. The
 * follower's position, masked to one axis by _posMask, is turned into a 0–1 progress value between
 * _start and _end, and _curve reshapes that value. The reshaped value blends the two end rotations
 * and the zoom scales, and the results are written back to the follower. When _lockToTrack is set,
 * a helper transform is placed at the same progress point on the straight line between the ends
 * and handed to the follower as its second target.
 */
using UnityEngine;

public class CameraTrack : MonoBehaviour {
    [SerializeField]
    string _followerTag;
    [SerializeField]
    Transform _start;
    [SerializeField]
    Transform _end;
    [SerializeField]
    AnimationCurve _curve;
    [SerializeField]
    Vector3 _posMask = Vector3.right;
    [SerializeField]
    float _startZoomScale = 1;
    [SerializeField]
    float _endZoomScale = 1;
    [SerializeField]
    bool _lockToTrack;

    Transform lockedTgt;
    /// <summary>
    /// Created on first use under _start's parent, so its position is set in the same space as the
    /// track ends; the same object is reused afterwards.
    /// </summary>
    Transform LockedTarget {
        get {
            if(lockedTgt == null) {
                var go = new GameObject("target");
                go.transform.parent = _start.parent;
                lockedTgt = go.transform;
            }
            return lockedTgt;
        }
    }

	void Update () {
        var follower = FollowTransform.GetFollower(_followerTag, true);
        if(follower != null) {
            Vector3 pos, look, up;
            follower.GetBaseVectors(out pos, out look, out up);

            Vector3 start = _start.position;
            Vector3 end = _end.position;

            // The projection ratio cancels the length of _posMask. For example, with mask (1,0,0),
            // start x=0, end x=10 and follower x=4, t = 4/10 = 0.4; positions before start or past
            // end clamp to 0 or 1.
            float t = Mathf.Clamp01(Vector3.Dot(pos - start, _posMask) / Vector3.Dot(end - start, _posMask));
            float k = _curve.Evaluate(t);
            var qsrc = _start.localRotation;
            var qdst = _end.localRotation;

            var qlerp = Quaternion.Slerp(qsrc, qdst, k);
            // The look vector is scaled by the blended zoom factor and then rotated by the blended
            // rotation; the up vector is treated as Euler angles and composed with the same
            // rotation.
            Vector3 zoom = qlerp * (look * Mathf.Lerp(_startZoomScale, _endZoomScale, k));
            follower.SetVectors(zoom, (qlerp * Quaternion.Euler(up)).eulerAngles);

            if(_lockToTrack) {
                var tgt = LockedTarget;
                // The target position uses the linear t, not the curve-shaped k, so it tracks the
                // follower's actual progress along the axis.
                tgt.position = Vector3.Lerp(start, end, t);
                follower.SetSecondTarget(tgt, 1f);
            } else {
                // The second target is cleared only if it is still this track's helper, so a
                // target set by another component is left alone.
                if (follower.GetSecondTarget() == lockedTgt) {
                    follower.SetSecondTarget(null, 0f);
                }
            }
        }
	}
}
