using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A creature of the game: the player or an enemy. It owns its EntityComponents (actions, attacks,
/// hittables, graphics...), runs one action at a time, walks in the direction it is given at the
/// speed of its current mover, stays on the floor unless something releases it, and keeps named
/// state variables that are saved with it.
/// </summary>
public class Entity : UpdateBehaviour, IUpdatable, IExprContext {
    /// <summary>
    /// Handed out by ReleaseFromFloor; calling it attaches the entity to the floor again.
    /// </summary>
    public delegate void FloorAttacher();

    /// <summary>
    /// An action name served by an ActionSwitcher, which picks the action from a state variable.
    /// </summary>
    [Serializable]
    public class NamedSwitcher {
        public string name;
        public ActionSwitcher switcher;
    }

    [SerializeField]
    private Transform _realTransform;
    [SerializeField]
    private Transform _effectTransform;
    [SerializeField]
    private Vector3 _traceOffset = new Vector3(0, 0.5f, 0);
    [SerializeField]
    private string _defaultAnim = "idle";
    [SerializeField]
    private Moveable _defaultMover;
    [SerializeField]
    private NamedSwitcher[] _actionSwitchers;
    [SerializeField]
    private UpdatableLayer _updateLayer;

    [SerializeField]
    private LayerMask _floorLayer;
    [SerializeField]
    private float _floorTraceOffset = 1f;
    [SerializeField]
    private float _floorDepth = 2f;

    [SerializeField]
    private float _knockbackDrag = 20f;

    [SerializeField]
    private SaverOwner _saver;
    [SerializeField]
    private string _savePath;
    [SerializeField]
    private List<string> _levelVars = new List<string>();

    private EntityStateData state;

    private bool inited;
    private List<EntityComponent> components = new List<EntityComponent>();
    private EntityAnimator animator;
    private ObjectComponentMap componentMap;
    private BC_Body body;

    private Quaternion baseRotation = Quaternion.identity;
    private float currentRotation;
    private float turnSpeed;

    private Vector3 moveDir;
    private bool moving;
    private bool turnToMove;
    private bool playingMoveAnim;
    private Vector3 moveVelocity;
    private Vector3 knockback;

    #region Lifecycle
    private void Awake() {
        Init();
    }

    protected override UpdatableLayer GetUpdatableLayer() {
        return _updateLayer;
    }

    /// <summary>
    /// Gathers the entity's components and enables them in ActivationPrio order. Runs once.
    /// </summary>
    public void Init() {
        if (inited) {
            return;
        }
        inited = true;

        state.stateVars = new Dictionary<string, int>();
        state.floorReleasers = new List<object>();
        state.moverStack = new List<Moveable>();

        animator = GetComponentInChildren<EntityAnimator>();
        if (animator != null) {
            animator.RealEntity = this;
        }
        componentMap = GetComponent<ObjectComponentMap>();
        body = GetComponent<BC_Body>();

        RegisterBaseRotation(baseRotation);

        // OrderBy is stable, so equal priorities keep their order in the hierarchy.
        List<EntityComponent> found = GetComponentsInChildren<EntityComponent>(true).OrderBy(c => c.ActivationPrio).ToList();
        components.AddRange(found);
        for (int i = 0; i < found.Count; ++i) {
            found[i].Enable(this);
        }
    }

    /// <summary>
    /// The rotation the model has when facing +Z; turning is applied on top of it.
    /// </summary>
    public void RegisterBaseRotation(Quaternion rot) {
        baseRotation = rot;
        currentRotation = state.targetRotation = YawOf(transform.rotation * Quaternion.Inverse(baseRotation) * Vector3.forward);
    }

    /// <summary>
    /// Brings the entity into play: shows it, reads its saved state and activates its components.
    /// </summary>
    public void Activate() {
        Init();
        if (state.activated) {
            return;
        }
        gameObject.SetActive(true);
        state.activated = true;
        state.deathSignal = false;
        state.currentAction = null;
        state.floorReleasers.Clear();
        state.moverStack.Clear();
        moving = false;
        moveVelocity = Vector3.zero;
        knockback = Vector3.zero;

        LoadState();
        if (_saver != null) {
            _saver.OnGatherData += SaveState;
        }

        for (int i = 0; i < components.Count; ++i) {
            components[i].Activate();
        }

        PlayDefaultAnim();
    }

    /// <summary>
    /// Takes the entity out of play: stops its action, deactivates its components and hides it.
    /// </summary>
    public void Deactivate() {
        if (!state.activated) {
            return;
        }
        StopCurrentAction(true);
        StopMoving();
        for (int i = components.Count - 1; i >= 0; --i) {
            components[i].Deactivate();
        }
        state.activated = false;
        gameObject.SetActive(false);
    }

    protected override void OnDisable() {
        base.OnDisable();
        if (_saver != null) {
            _saver.OnGatherData -= SaveState;
        }
    }

    public bool InactiveOrDead {
        get { return !state.activated || state.deathSignal; }
    }

    /// <summary>
    /// Marks the entity dead: its action is cancelled, it stops, and the death listeners are told.
    /// </summary>
    public void SignalDeath(Killable.DetailedDeathData data) {
        if (state.deathSignal) {
            return;
        }
        state.deathSignal = true;
        StopCurrentAction(true);
        StopMoving();
        LocalEvents.SendDeath(this);
        LocalEvents.SendDetailedDeath(this, data);
    }
    #endregion

    #region Components
    public T GetEntityComponent<T>() where T : class {
        for (int i = 0; i < components.Count; ++i) {
            T c = components[i] as T;
            if (c != null) {
                return c;
            }
        }
        return null;
    }

    /// <summary>
    /// A component added here is enabled at once, and activated if the entity is active.
    /// </summary>
    public T GetOrAddEntityComponent<T>() where T : EntityComponent {
        T c = GetEntityComponent<T>();
        if (c == null) {
            c = gameObject.AddComponent<T>();
            components.Add(c);
            c.Enable(this);
            if (state.activated) {
                c.Activate();
            }
        }
        return c;
    }

    public ObjectComponentMap ComponentMap {
        get { return componentMap; }
    }
    #endregion

    #region Space
    public Vector3 WorldPosition {
        get { return transform.position; }
    }

    public Vector3 WorldTracePosition {
        get { return transform.position + _traceOffset; }
    }

    public Vector3 ForwardVector {
        get { return Quaternion.AngleAxis(currentRotation, Vector3.up) * Vector3.forward; }
    }

    public Transform RealTransform {
        get { return _realTransform != null ? _realTransform : transform; }
    }

    public Transform EffectTransform {
        get { return _effectTransform != null ? _effectTransform : RealTransform; }
    }

    private static float YawOf(Vector3 dir) {
        return Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
    }

    private void ApplyRotation() {
        transform.rotation = Quaternion.AngleAxis(currentRotation, Vector3.up) * baseRotation;
    }

    /// <summary>
    /// Turns to face dir (flattened). A speed of 0 or less turns at once; otherwise the entity
    /// turns at that many degrees per second.
    /// </summary>
    public void TurnTo(Vector3 dir, float speed) {
        dir.y = 0;
        if (dir.sqrMagnitude < 1e-6f) {
            return;
        }
        state.targetRotation = YawOf(dir);
        turnSpeed = speed;
        if (speed <= 0) {
            currentRotation = state.targetRotation;
            ApplyRotation();
        }
    }

    /// <summary>
    /// Moves with the given velocity for this frame. Calls add up; what has been asked is applied
    /// at the end of the entity's update.
    /// </summary>
    public void Move(Vector3 velocity) {
        moveVelocity += velocity;
    }

    /// <summary>
    /// Pushes the entity with the given velocity, which dies down at the knockback drag.
    /// </summary>
    public void Knockback(Vector3 velocity) {
        velocity.y = 0;
        knockback = velocity;
    }

    /// <summary>
    /// Puts the entity at pos at once.
    /// </summary>
    public void MovePosition(Vector3 pos) {
        transform.position = pos;
    }

    /// <summary>
    /// Lets the entity leave the floor until the returned attacher is called. Several releasers
    /// may hold it at once.
    /// </summary>
    public FloorAttacher ReleaseFromFloor(object releaser) {
        state.floorReleasers.Add(releaser);
        return () => { state.floorReleasers.Remove(releaser); };
    }

    public bool IsOnFloor {
        get { return state.floorReleasers.Count == 0; }
    }

    /// <summary>
    /// The floor under pos, traced down through the collision world on the floor layers. On a miss
    /// point is pos.
    /// </summary>
    public bool GetFloorPointForPos(Vector3 pos, out Vector3 point) {
        return PhysicsUtility.GetFloorPoint(pos, _floorTraceOffset, _floorDepth, _floorLayer, out point);
    }
    #endregion

    #region Movement
    /// <summary>
    /// Walks in dir (flattened, at most length 1) until told otherwise; a zero direction stops.
    /// With turn, the entity also turns to face where it walks.
    /// </summary>
    public void SetMoveDirection(Vector3 dir, bool turn) {
        dir.y = 0;
        if (dir.sqrMagnitude < 1e-4f) {
            StopMoving();
            return;
        }
        if (dir.sqrMagnitude > 1f) {
            dir.Normalize();
        }
        moveDir = dir;
        moving = true;
        turnToMove = turn;
    }

    public bool GetMoveDirection(out Vector3 dir) {
        dir = moveDir;
        return moving;
    }

    public void StopMoving() {
        moving = false;
        moveDir = Vector3.zero;
        // The walk animation stops now, so an animation played after this stays.
        if (playingMoveAnim && state.currentAction == null && !InactiveOrDead) {
            PlayDefaultAnim();
        }
    }

    /// <summary>
    /// Makes the named mover current until it is popped. Returns null when the entity has no
    /// mover of that name.
    /// </summary>
    public Moveable PushMover(string name) {
        Moveable[] movers = GetComponentsInChildren<Moveable>(true);
        for (int i = 0; i < movers.Length; ++i) {
            if (movers[i].MoverName == name) {
                state.moverStack.Add(movers[i]);
                return movers[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Takes the given mover off the stack, wherever it is, so the one before it is current again.
    /// </summary>
    public void PopMover(Moveable mover) {
        if (mover == null) {
            return;
        }
        int idx = state.moverStack.LastIndexOf(mover);
        if (idx != -1) {
            state.moverStack.RemoveAt(idx);
        }
    }

    public Moveable CurrentMover {
        get {
            if (state.moverStack != null && state.moverStack.Count > 0) {
                return state.moverStack[state.moverStack.Count - 1];
            }
            return _defaultMover;
        }
    }
    #endregion

    #region Actions
    /// <summary>
    /// The entity's action of that name; a named switcher picks it by a state variable.
    /// </summary>
    public EntityAction GetAction(string name) {
        if (_actionSwitchers != null) {
            for (int i = 0; i < _actionSwitchers.Length; ++i) {
                if (_actionSwitchers[i].name == name && _actionSwitchers[i].switcher != null) {
                    return _actionSwitchers[i].switcher.GetAction(this);
                }
            }
        }
        for (int i = 0; i < components.Count; ++i) {
            EntityAction a = components[i] as EntityAction;
            if (a != null && a.ActionName == name) {
                return a;
            }
        }
        return null;
    }

    /// <summary>
    /// Starts the named action. It is refused while the entity is inactive or dead, when a
    /// modifier prevents the name, when the action can't run, or when the running action has a
    /// priority it can't override; otherwise the running action is cancelled.
    /// </summary>
    public bool DoAction(string name, EntityAction.ActionData data) {
        if (InactiveOrDead || LocalMods.PreventAction(name)) {
            return false;
        }
        EntityAction action = GetAction(name);
        if (action == null) {
            return false;
        }
        if (!action.CanDoAction(data)) {
            return false;
        }
        EntityAction current = state.currentAction;
        if (current != null && !action.CanOverride(current)) {
            return false;
        }
        StopCurrentAction(true);
        state.currentAction = action;
        action.Fire(data);
        return true;
    }

    public bool Attack(string name, EntityAction.ActionData data) {
        return DoAction(name, data);
    }

    /// <summary>
    /// Cancels the action if it is the one running.
    /// </summary>
    public void CancelAction(EntityAction action) {
        if (action != null && action == state.currentAction) {
            StopCurrentAction(true);
        }
    }

    public EntityAction CurrentAction {
        get { return state.currentAction; }
    }

    public bool IsInAction {
        get { return state.currentAction != null; }
    }

    private void StopCurrentAction(bool cancel) {
        EntityAction action = state.currentAction;
        if (action == null) {
            return;
        }
        // Cleared first, so a stop listener may start the next action.
        state.currentAction = null;
        action.Stop(cancel);
        if (state.currentAction == null && !InactiveOrDead) {
            PlayDefaultAnim();
        }
    }

    private void UpdateAction() {
        EntityAction action = state.currentAction;
        if (action == null) {
            return;
        }
        bool running = action.UpdateAction();
        if (action != state.currentAction) {
            return;
        }
        if (!running) {
            StopCurrentAction(false);
        }
    }
    #endregion

    #region Animation
    public string DefaultAnimName {
        get {
            Moveable mover = CurrentMover;
            if (mover != null && !string.IsNullOrEmpty(mover.IdleAnim)) {
                return mover.IdleAnim;
            }
            return _defaultAnim;
        }
    }

    public EntityAnimator.AnimatorState PlayAnimation(string name, int variation = 0) {
        if (animator == null || string.IsNullOrEmpty(name)) {
            return null;
        }
        return animator.PlayAnim(name, variation);
    }

    public EntityAnimator.AnimatorState PushAnimation(string name) {
        if (animator == null) {
            return null;
        }
        return animator.PushAnim(name);
    }

    public void PopAnimation(EntityAnimator.AnimatorState anim) {
        if (animator != null) {
            animator.PopAnim(anim);
        }
    }

    /// <summary>
    /// The walk animation while walking, otherwise the default one.
    /// </summary>
    private void PlayDefaultAnim() {
        Moveable mover = CurrentMover;
        playingMoveAnim = moving && mover != null && !string.IsNullOrEmpty(mover.MoveAnim);
        PlayAnimation(playingMoveAnim ? mover.MoveAnim : DefaultAnimName);
    }
    #endregion

    #region Effects
    public EntityGraphics RealGraphics {
        get { return GetEntityComponent<EntityGraphics>(); }
    }

    public object SoundContext {
        get { return RealTransform; }
    }

    public BaseEffect.EffectData MakeEffectData() {
        BaseEffect.EffectData data = new BaseEffect.EffectData();
        data.graphics = RealGraphics;
        data.soundContext = SoundContext;
        data.target = EffectTransform;
        return data;
    }
    #endregion

    #region State
    public EntityEventsOwner LocalEvents {
        get { return state.LocalEvents; }
    }

    public EntityDataModifier LocalMods {
        get { return state.LocalMods; }
    }

    public DropTableContext DropContext {
        get { return state.DropContext; }
    }

    public int GetStateVariable(string name) {
        int v;
        if (state.stateVars != null && state.stateVars.TryGetValue(name, out v)) {
            return v;
        }
        return 0;
    }

    public bool HasStateVariable(string name) {
        return state.stateVars != null && state.stateVars.ContainsKey(name);
    }

    /// <summary>
    /// Sets the variable and tells the VarSetListeners.
    /// </summary>
    public void SetStateVariable(string name, int value) {
        if (state.stateVars == null) {
            state.stateVars = new Dictionary<string, int>();
        }
        state.stateVars[name] = value;
        LocalEvents.SendVarSet(this, name, value);
    }

    int IExprContext.GetValue(string key) {
        return GetStateVariable(key);
    }

    void IExprContext.SetValue(string key, int value) {
        SetStateVariable(key, value);
    }

    private bool GetSavers(out IDataSaver local, out IDataSaver level) {
        if (_saver == null || string.IsNullOrEmpty(_savePath)) {
            local = level = null;
            return false;
        }
        local = _saver.GetSaver(_savePath);
        string dir, leaf;
        SaverOwner.SplitPathAndName(_savePath, out dir, out leaf);
        level = _saver.LevelStorage.GetLocalSaver(leaf);
        return local != null;
    }

    /// <summary>
    /// Reads the state variables and drop tables from the entity's savers; level variables come
    /// from the level's saver.
    /// </summary>
    private void LoadState() {
        IDataSaver local, level;
        if (GetSavers(out local, out level)) {
            state.Load(local, level, _levelVars);
            for (int i = 0; i < components.Count; ++i) {
                components[i].ReadSaveData(local, level);
            }
        }
    }

    /// <summary>
    /// Writes the state variables (level variables to the level's saver) and drop tables.
    /// </summary>
    public void SaveState() {
        IDataSaver local, level;
        if (GetSavers(out local, out level)) {
            state.Save(local, level, _levelVars);
            for (int i = 0; i < components.Count; ++i) {
                components[i].WriteSaveData(local, level);
            }
        }
    }
    #endregion

    #region Update
    void IUpdatable.UpdateObject() {
        if (InactiveOrDead) {
            if (body != null) {
                body.Velocity = Vector3.zero;
            }
            return;
        }
        float dt = Time.deltaTime;

        UpdateAction();

        Moveable mover = CurrentMover;
        if (state.currentAction == null) {
            if (moving && mover != null) {
                Move(moveDir * mover.Speed * LocalMods.MoveSpeedMultiplier);
                if (turnToMove) {
                    TurnTo(moveDir, mover.TurnSpeed);
                }
            }
            // Switches between the walk and the default animation as walking starts and stops.
            bool wantMove = moving && mover != null && !string.IsNullOrEmpty(mover.MoveAnim);
            if (wantMove != playingMoveAnim) {
                PlayDefaultAnim();
            }
        }

        if (currentRotation != state.targetRotation && turnSpeed > 0) {
            currentRotation = Mathf.MoveTowardsAngle(currentRotation, state.targetRotation, turnSpeed * dt);
            ApplyRotation();
        }

        if (knockback != Vector3.zero) {
            Move(knockback);
            knockback = Vector3.MoveTowards(knockback, Vector3.zero, _knockbackDrag * dt);
        }

        ApplyMove(dt);
    }

    /// <summary>
    /// A body is given the velocity, so the collision world moves it and stops it at walls;
    /// without one the entity moves itself. While on the floor it then stands on the floor point.
    /// </summary>
    private void ApplyMove(float dt) {
        Vector3 vel = moveVelocity;
        moveVelocity = Vector3.zero;
        if (body != null) {
            body.Velocity = vel;
        } else {
            transform.position += vel * dt;
        }
        Vector3 floor;
        if (IsOnFloor && GetFloorPointForPos(transform.position, out floor)) {
            transform.position = floor;
        }
    }
    #endregion
}
