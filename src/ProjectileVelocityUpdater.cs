/*
 * Base for velocity steps chained by ProjectileMover; the launch hook passes velocity through
 * unchanged unless overridden.
 */
using UnityEngine;

/// <summary>
/// Projectile velocity updater
/// </summary>

public abstract class ProjectileVelocityUpdater : ProjectileComponent
{
	#region Functions

	public virtual Vector3 UpdateStartVelocity(Vector3 inVel, Projectile.ProjectileData data) { return inVel; }
	public abstract Vector3 UpdateVelocity(Vector3 inVel);

	#endregion
}
