/*
 * Base for projectile parts. Enable stores the owning Projectile once. Activate and Deactivate
 * switch the component's enabled flag before calling the matching virtual hook, so subclasses
 * override only the Do methods. UpdateData forwards new data without changing enabled.
 */
using UnityEngine;

public abstract class ProjectileComponent : UpdateBehaviour {
	protected Projectile owner;

	protected virtual void DoEnable( Projectile owner ) { }
	public void Enable( Projectile owner ) {
		this.owner = owner;
		DoEnable( owner );
	}

	protected virtual void DoActivate( Projectile.ProjectileData data, float speed ) { }
	public void Activate( Projectile.ProjectileData data, float speed ) {
		enabled = true;
		DoActivate( data, speed );
	}

	protected virtual void DoUpdateData( Projectile.ProjectileData data, float speed ) { }
	public void UpdateData( Projectile.ProjectileData data, float speed ) {
		DoUpdateData( data, speed );
	}

	protected virtual void DoDeactivate() { }
	public void Deactivate() {
		enabled = false;
		DoDeactivate();
	}
};
