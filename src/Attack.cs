/*
 * Base for attacks driven by an action over a normalized time. AttackStarted resets the once-only
 * flag, DoUpdate fires DoAttack when time reaches the action time, and AttackStopped fires it on
 * an uncancelled early stop. Weapon graphics are spawned on enable and toggled by Show and Hide.
 */
using UnityEngine;

public abstract class Attack : EntityComponent {	
    [SerializeField]
    private WeaponGraphics _weaponPrefab;
    [SerializeField]
    private string _weaponBone;
    
    private WeaponGraphics graphics;
    private WeaponGraphics graphRef;
    
    public abstract string GetAttackTypeString();
    
    [SerializeField]
    private float _attackActionTime = 0.25f;
    
    protected bool didAction;
    
    public virtual bool CanAttack() {
        return !owner.LocalMods.PreventAttack(this);
    }
    
    protected float AttackActionTime { get { return _attackActionTime; } }

    /// <summary>
    /// Prefers the instance spawned in DoEnable; otherwise it uses the one lent through
    /// SetGraphicsRef, as CompoundAttack does for its children.
    /// </summary>
    public WeaponGraphics Graphics { get { return graphics != null ? graphics : graphRef; } }
    
    protected override void DoEnable(Entity owner) {
        if(_weaponPrefab != null) {
            graphics = WeaponGraphics.Create(_weaponPrefab, owner, _weaponBone);
        }
    }
    
    protected override void DoDeactivate() {
        if(graphics != null) {
            graphics.Deactivate();
        }
    }
    
    protected virtual void DoAttack(Vector3 dir, EntityAction.ActionData inData) {
        
    }

    public void SetGraphicsRef(WeaponGraphics g) {
        graphRef = g;
    }

    public virtual void ShowGraphics() {
        if(graphics != null) {
            graphics.Activate();
        }
    }

    public virtual void HideGraphics() {
        if (graphics != null) {
            graphics.Deactivate();
        }
    }

    public virtual void AttackStarted() {
        didAction = false;
    }

    /// <summary>
    /// Stopping before the action time still attacks unless cancelled, and didAction keeps a second
    /// DoAttack from firing.
    /// </summary>
    public virtual void AttackStopped(bool cancel, Vector3 dir, EntityAction.ActionData inData) {
        if (!cancel && !didAction) {
            DoAttack(dir, inData);
        }
    }
    
    public void FlagAction() {
        didAction = true;
    }
    
    public virtual bool HitFlag { get { return false; } }

    /// <summary>
    /// When called from AttackAction, t is the fraction of the attack's duration, so 0.25 with a 1
    /// s attack fires at 0.25 s.
    /// </summary>
    public virtual void DoUpdate(float t, Vector3 dir, EntityAction.ActionData inData) {
        if (t >= _attackActionTime && !didAction) {
            didAction = true;
            DoAttack(dir, inData);
        }
    }

    public virtual void UpdateGraphics(float t) {
        if (graphics != null) {
            graphics.UpdateGfx(t);
        }
    }
}
