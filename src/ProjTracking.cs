/*
 * Steers the projectile's velocity toward a target each frame at up to _turnSpeed degrees per
 * second. It keeps the target from activation until a data update supplies a new non-null one.
 */
using UnityEngine;

/// <summary>
/// Proj tracking
/// </summary>

[AddComponentMenu("Ittle 2/Projectiles/Modes/Proj tracking")]
public class ProjTracking : ProjectileVelocityUpdater
{
	#region Fields

	[SerializeField] private float _turnSpeed = 90;
	[SerializeField] private Vector3 _dirMask = new Vector3(1, 0, 1);

	private Transform target;

	#endregion

	#region Functions

	protected override void DoActivate(Projectile.ProjectileData data, float speed)
	{
		target = data.target;
	}

	protected override void DoUpdateData(Projectile.ProjectileData data, float speed)
	{
		target = data.target ?? target;
	}

	public override Vector3 UpdateVelocity(Vector3 inVel)
	{
		if (target != null && target.gameObject.activeInHierarchy)
		{
			// The default mask zeroes the vertical offset, so homing turns only in the XZ plane;
			// speed stays the same because RotateTowards gets a zero magnitude delta.
			Vector3 diff = MathUtility.CompMul(target.position - owner.transform.position, _dirMask);

			Vector3 newVel = Vector3.RotateTowards(inVel, diff, _turnSpeed * Time.deltaTime * Mathf.Deg2Rad, 0);
			return newVel;
		}

		return inVel;
	}

	#endregion
}
