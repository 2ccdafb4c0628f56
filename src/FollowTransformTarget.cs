/*
 * While enabled, sets a transform, by default its own, as the named follower's second target with
 * weight _mu. On disable it clears that target only if it is still this component's target, so a
 * target set by someone else is left in place.
 */
using UnityEngine;

public class FollowTransformTarget : MonoBehaviour {
    [SerializeField]
    string _follower;
    [SerializeField]
    Transform _target;
    [SerializeField]
    float _mu = 1;

    FollowTransform follower;

    Transform Target {
        get {
            if(_target == null) {
                _target = transform;
            }
            return _target;
        }
    }

    void OnEnable() {
        var follow = FollowTransform.GetFollower(_follower, false);
        if(follow != null) {
            follow.SetSecondTarget(Target, _mu);
            follower = follow;
        }
    }

    void OnDisable() {
        if(follower != null) {
            if(follower.GetSecondTarget() == Target) {
                follower.SetSecondTarget(null, 0f);
            }
        }
    }
}
