/*
 * Runs one attack as an entity action. On start it resolves the attack (fixed, or through an
 * AttackSwitcher), picks and optionally snaps a direction, turns the entity and shows weapon
 * graphics. Each update advances a timer and drives the animation and the attack by the normalized
 * time. It also hides graphics past a threshold and moves the entity along a speed curve for the
 * first MoveTime seconds. Stopping hands the final direction to the attack, so an attack that has
 * not fired yet can still trigger.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Entity/Attack/Attack action")]
public class AttackAction : EntityAction {
    [System.Serializable]
    public class Data {
        [SerializeField]
        private EntityAction.TimePrio[] _timePrios;
        [SerializeField]
        private AnimationCurve _moveSpeed;
        
        [SerializeField]
        private bool _forceMove;
        [SerializeField]
        private bool _affectMoveSpeed = false;
        [SerializeField]
        float _moveTime = 0.1f;
        
        public TimePrio[] GetTimePrios() {
            return _timePrios;
        }

        public float MoveTime { get { return _moveTime; } }
        
        public float GetMoveSpeed(float mu) {
            return _moveSpeed.Evaluate(mu);
        }

        public bool ForceMove { get { return _forceMove; } }

        public bool AffectMoveSpeed { get { return _affectMoveSpeed; } }
    }
    
    [SerializeField]
    private string _attackAnim;
    [SerializeField]
    private float _snapAngle;
    
    [SerializeField]
    private Data _data;
    [SerializeField]
    private AttackActionData _sharedData;

    [SerializeField]
    private bool _scaleAnim = true;
    [SerializeField]
    private float _attackTime = 1.0f;
    [SerializeField]
    private float _hideGraphicsTime = 0.8f;
    [SerializeField]
    private bool _turnToDir = true;

    [SerializeField]
    private AttackSwitcher _attackSwitcher;
    [SerializeField]
    private Attack _currentAttack;
    
    ActionData inData;
    Data realData;
    float timer;
    
    bool hidGfx;
    
    bool doMove;
    Vector3 moveDir;
    
    Vector3[] snapDirs;
    
    private void Awake() {
        // Shared asset data, when assigned, replaces the inline _data for movement and priority
        // settings.
        realData = _sharedData != null ? _sharedData.Data : _data;
        
        if (_snapAngle > 0) {
            // Snap directions lie on the XZ plane, starting at +X and spaced every _snapAngle
            // degrees; 90 gives four, while 100 gives floor(3.6) = 3 at 0, 100 and 200 degrees.
            int cnt = Mathf.FloorToInt(360.0f / _snapAngle);
            float rad = Mathf.Deg2Rad * _snapAngle;
            snapDirs = new Vector3[cnt];
            for (int i = 0; i < cnt; ++i) {
                float cur = i * rad;
                snapDirs[i] = new Vector3(Mathf.Cos(cur), 0, Mathf.Sin(cur));
            }
        }
    }

    protected override bool CheckOverride(EntityAction other) {
        return base.CheckOverride(other);
    }

    protected override int GetPrio() {
        TimePrio[] prios = realData.GetTimePrios();
        // Scans from the last entry back, so entries are expected in ascending timeMul. With
        // _attackTime 1 and timeMuls 0.2 and 0.6, a timer of 0.7 yields the second prio and 0.1
        // falls back to base.
        for (int i = prios.Length - 1; i >= 0; --i) {
            TimePrio tp = prios[i];
            if (timer >= _attackTime * tp.timeMul) {
                return tp.prio;
            }
        }
        return base.GetPrio();
    }
    
    EntityAnimator.AnimatorState animState;

    public override bool CanDoAction(ActionData data) {
        // With a switcher, only the resolved attack's CanAttack decides; base.CanDoAction is
        // consulted only for the fixed attack.
        if(_attackSwitcher != null) {
            Attack att = _attackSwitcher.GetAttack(owner);
            return att != null && att.CanAttack();
        } else {
            return _currentAttack != null && _currentAttack.CanAttack() && base.CanDoAction(data);
        }
    }

    protected override void DoAction(ActionData data) {
        inData = data;
        animState = owner.PlayAnimation(_attackAnim);
        // Dropping the state leaves the clip at its own playback speed, since DoUpdate only scrubs
        // animState when it is set.
        if (!_scaleAnim) {
            animState = null;
        }
        timer = 0;
        hidGfx = false;
        
        doMove = realData.ForceMove;
        
        bool snap = false;
        
        // Input longer than about 0.32 units forces movement along it. Otherwise the entity's
        // facing is used, and movement depends on ForceMove.
        if (data.dir.sqrMagnitude > (0.1f) ) {
            doMove = true;
            moveDir = data.dir.normalized;
            snap = true;
        } else {
            moveDir = owner.ForwardVector;
        }
        
        if (snapDirs != null) {
            // best starts at 0, so only directions within 90 degrees can win; for moveDir (0.8, 0,
            // 0.6) with four snaps, dots 0.8 and 0.6 pick +X. Snapping also applies to the facing
            // fallback.
            float best = 0;
            int idx = -1;
            for (int i = 0; i < snapDirs.Length; ++i) {
                float t = Vector3.Dot(snapDirs[i], moveDir);
                if (t > best) {
                    best = t;
                    idx = i;
                }
            }
            if (idx != -1) {
                moveDir = snapDirs[idx];
                snap = true;
            }
        }
        
        if (snap && _turnToDir) {
            owner.TurnTo(moveDir, 0);
        }

        if (_attackSwitcher != null) {
            _currentAttack = _attackSwitcher.GetAttack(owner);
        }

        _currentAttack.AttackStarted();
        _currentAttack.ShowGraphics();
    }

    protected override void StopAction(bool cancel) {
        timer = 0;
        _currentAttack.AttackStopped(cancel, moveDir.normalized, inData);
        if (!hidGfx) {
            _currentAttack.HideGraphics();
        }
    }

    protected override bool DoUpdate() {
        timer += Time.deltaTime;
        
        float mu = Mathf.Clamp01(timer / _attackTime);
        if (!ReferenceEquals(animState, null)) {
            animState.timeValue = mu;
        }
        
        _currentAttack.DoUpdate(mu, moveDir, inData);
        if (!hidGfx && mu >= _hideGraphicsTime) {
            hidGfx = true;
            _currentAttack.HideGraphics();
        } else if (mu < _hideGraphicsTime) {
            // Graphics time is rescaled to the visible span: with _hideGraphicsTime 0.8, mu 0.4
            // becomes 0.5.
            _currentAttack.UpdateGraphics(mu / _hideGraphicsTime);
        }
        
        float moveTime = realData.MoveTime;
        // Movement uses its own clock: the curve is sampled over timer / MoveTime and stops once
        // MoveTime seconds have passed, independent of _attackTime.
        if (doMove && timer < moveTime) {
            float timeMu = Mathf.Clamp01(timer / moveTime);
            float realMulti = realData.GetMoveSpeed(timeMu);
            if (realData.AffectMoveSpeed) {
                realMulti *= owner.LocalMods.MoveSpeedMultiplier;
            }
            owner.Move(moveDir * realMulti);
        }
        
        return (timer < _attackTime);
    }
}
