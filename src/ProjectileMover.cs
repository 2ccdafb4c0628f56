/*
 * Base for projectile movers. On enable it collects the ProjectileVelocityUpdater components in
 * the owner's hierarchy. It runs them in order over the launch velocity, and then on each move
 * over the current velocity before the subclass's DoMove.
 */
using UnityEngine;

/// <summary>
/// Projectile mover
/// </summary>

public abstract class ProjectileMover : ProjectileComponent
{
	#region Fields

	ProjectileVelocityUpdater[] velocityUpdaters;

	#endregion

	#region Functions

	protected override sealed void DoEnable(Projectile owner)
	{
		velocityUpdaters = owner.GetComponentsInChildren<ProjectileVelocityUpdater>();
	}

	protected Vector3 GetStartVel(Vector3 vel, Projectile.ProjectileData data)
	{
		if (velocityUpdaters != null)
		{
			for (int i = 0; i < velocityUpdaters.Length; ++i)
				vel = velocityUpdaters[i].UpdateStartVelocity(vel, data);
		}

		return vel;
	}

	public bool UpdateMove()
	{
		if (velocityUpdaters != null && velocityUpdaters.Length > 0)
		{
			Vector3 startVel = GetVelocity();
			Vector3 currVel = startVel;

			for (int i = 0; i < velocityUpdaters.Length; ++i)
				currVel = velocityUpdaters[i].UpdateVelocity(currVel);

			SetVelocity(currVel);

			// The owner's direction is refreshed only when the updaters changed the velocity by
			// more than 0.01 (squared threshold 0.0001).
			if ((currVel - startVel).sqrMagnitude > 0.0001f)
				owner.UpdateDir(currVel.normalized);
		}

		return DoMove();
	}

	protected virtual void SetVelocity(Vector3 vel)
	{ }

	public Vector3 Velocity
	{
		get { return GetVelocity(); }
		set { SetVelocity(value); }
	}

	protected abstract bool DoMove();
	protected abstract Vector3 GetVelocity();

	#endregion
}
