/*
 * Sends an ITeleportable from this object to a TeleportTarget, found by name when not assigned.
 * Teleport reads the traveller's vectors and can snap its direction to this object's axes. It then
 * checks the target, fills a Data with this side's position and facing, lets the traveller apply
 * it, and plays the in and out effects.
 */
using UnityEngine;

public class Teleporting : MonoBehaviour {

    [SerializeField]
    private TeleportTarget _target;

    [SerializeField]
    private string _targetName;

    [SerializeField]
    private BaseQuickEffect _inEffect;

    [SerializeField]
    private BaseQuickEffect _outEffect;

    [SerializeField]
    private GameObject _ignoreTarget;

    [SerializeField]
    private bool _rectifyVectors;

    [SerializeField]
    private Vector3 _forward = -Vector3.forward;

    void Start()
    {
        if (_ignoreTarget == null)
        {
            _ignoreTarget = gameObject;
        }

        if (_target == null)
        {
            _target = TeleportTarget.GetByName(_targetName, _ignoreTarget);
        }
    }

    TeleportTarget Target
    {
        get
        {
            // A missing target, or one whose object is inactive in the hierarchy, is looked up
            // again by name on each access.
            if (_target == null || !_target.gameObject.activeInHierarchy)
            {
                _target = TeleportTarget.GetByName(_targetName, _ignoreTarget);
            }

            return _target;
        }
    }

    public bool CanTeleport()
    {
        TeleportTarget T = Target;
        return gameObject.activeInHierarchy && T != null && T.IsValid();
    }

    public bool CanTeleport(Vector3 inDir)
    {
        TeleportTarget T = Target;
        return gameObject.activeInHierarchy && T != null && T.IsValid(inDir);
    }

    private Vector3 Rectify(Vector3 V)
    {
        // Picks this object's signed right or forward axis, whichever V lines up with more:
        // unrotated, (3,0,-5) gives (0,0,-1); ties pick forward.
        float X = Vector3.Dot(transform.right, V);
        float Z = Vector3.Dot(transform.forward, V);

        if (Mathf.Abs(X) > Mathf.Abs(Z))
        {
            return Mathf.Sign(X) * transform.right;
        }
        else
        {
            return Mathf.Sign(Z) * transform.forward;
        }
    }

    public bool Teleport(ITeleportable teleportable)
    {
        Vector3 T, TD;
        teleportable.GetTeleportVector(out T, out TD);
        if (_rectifyVectors)
        {
            T = Rectify(transform.position - TD);
        }

        if (!CanTeleport(T))
        {
            return false;
        }

        // _target is used directly here because CanTeleport above has just refreshed it through
        // Target.
        Data data = _target.GetData(T);
        data.teleportPos = transform.position;
        data.inDir = transform.TransformDirection(_forward);

        // When the target rotates the traveller, entering against this side's facing is refused
        // unless the target allows backward entry.
        if (data.rotate && !_target.AllowBackward && Vector3.Dot(data.inDir, T) < 0)
        {
            return false;
        }

        if (!teleportable.Teleport(data))
        {
            return false;
        }

        BaseQuickEffect eIn = teleportable.OverrideInEffect ?? _inEffect;
        BaseQuickEffect eOut = teleportable.OverrideOutEffect ?? _outEffect;

        EffectFactory E = EffectFactory.Instance;
        E.PlayQuickEffect(eIn, transform.position, T, null);
        // The out effect faces the target's direction only when the target rotates the traveller.
        Vector3 outbound = data.rotate ? data.targetDir : T;
        E.PlayQuickEffect(eOut, data.target, outbound, null);
        return true;
    }

    public struct Data
    {
        public Vector3 target;
        public Vector3 targetDir;
        public Vector3 teleportPos;
        public Vector3 inDir;
        public bool rotate;

        public Data(Vector3 target, Vector3 targetDir, bool rotate)
        {
            this.target = target;
            this.targetDir = targetDir;
            this.rotate = rotate;

            // A struct constructor must set every field; Teleport replaces these two.
            teleportPos = Vector3.zero;
            inDir = Vector3.forward;
        }

        public Vector3 GetAdjustedTarget(Vector3 from)
        {
            // Only the vertical offset from the entry point carries over: teleportPos (5,0,5) and
            // from (6,2,4) add (0,2,0) to target.
            Vector3 tp = from - teleportPos;
            tp.x = tp.z = 0;
            return target + tp;
        }

        public Vector3 GetTransformedDir(Vector3 D)
        {
            // Splits D along inDir and its horizontal right, then rebuilds it from targetDir and
            // its right; with inDir (0,0,1) and targetDir (1,0,0), D (0,0,1) becomes (1,0,0). The
            // vertical part of D is dropped.
            Vector3 oldF = inDir;
            Vector3 oldR = Vector3.Cross(oldF, Vector3.up).normalized;

            float X = Vector3.Dot(D, oldR);
            float Z = Vector3.Dot(D, oldF);

            Vector3 newF = targetDir;
            Vector3 newR = Vector3.Cross(newF, Vector3.up).normalized;

            return newR * X + newF * Z;
        }
    }
}
