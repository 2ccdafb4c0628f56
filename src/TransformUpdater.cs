using UnityEngine;

/// <summary>
/// A timed change of a transform, such as sinking into a pit: over _time seconds the transform
/// moves by _offset along _moveCurve and is scaled by _scaleCurve, both from where it started.
/// MakeUpdater starts one run on a transform; its Update returns true once the time is up.
/// </summary>
[PersistentScriptableObject]
public class TransformUpdater : ScriptableObject {
    [SerializeField]
    private float _time = 1f;
    [SerializeField]
    private Vector3 _offset;
    [SerializeField]
    private AnimationCurve _moveCurve;
    [SerializeField]
    private AnimationCurve _scaleCurve;

    public class Updater {
        private TransformUpdater owner;
        private Transform target;
        private Vector3 startPos;
        private Vector3 startScale;
        private float timer;

        public Updater(TransformUpdater owner, Transform target) {
            this.owner = owner;
            this.target = target;
            startPos = target.position;
            startScale = target.localScale;
        }

        public bool Update() {
            timer += Time.deltaTime;
            float t = owner._time > 0 ? Mathf.Clamp01(timer / owner._time) : 1f;
            if (target != null) {
                if (owner._moveCurve != null) {
                    target.position = startPos + owner._offset * owner._moveCurve.Evaluate(t);
                }
                if (owner._scaleCurve != null) {
                    target.localScale = startScale * owner._scaleCurve.Evaluate(t);
                }
            }
            return t >= 1f;
        }
    }

    public Updater MakeUpdater(Transform target) {
        return new Updater(this, target);
    }
}
