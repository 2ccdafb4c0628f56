/*
 * Moves a projectile's speed toward a target by at most the acceleration per second, keeping its
 * direction; a stopped projectile is returned unchanged.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Projectiles/Modes/Proj accelerating")]
public class ProjAccelerating : ProjectileVelocityUpdater {
	[SerializeField] float _targetSpeed, _acc = 1f;

	public override Vector3 UpdateVelocity (Vector3 inVel)
	{
		float s = inVel.magnitude;
		if (s <= 0f) return inVel;
		float newS = Mathf.MoveTowards(s, _targetSpeed, _acc * Time.deltaTime);
		return inVel * (newS / s);
	}
}
