/*
 * Gives the projectile a ballistic arc by adding _gravity times the frame time each frame. At
 * launch it either aims at the data's target or adds a fixed or speed-scaled start velocity. Angle
 * aiming keeps the launch speed and solves for the elevation. Scale aiming keeps the launch
 * velocity and adds speed along the gravity axis.
 */
using UnityEngine;

/// <summary>
/// Proj vel arc
/// </summary>

[AddComponentMenu("Ittle 2/Projectiles/Modes/Proj vel arc")]
public class ProjVelArc : ProjectileVelocityUpdater
{
	#region Fields

	[BitMask(typeof(Mode))]
	[SerializeField] private Mode _mode;
	[SerializeField] private Range _speedRange;

	[SerializeField] private Vector3 _gravity = Vector3.down * 3;
	[SerializeField] private Vector3 _startVel = Vector3.up * 3;

	#endregion

	#region Functions

	Vector3 GetScaleToTargetVel(Vector3 inVel, Vector3 target)
	{
		Vector3 diff = target - transform.position;

		// vDist is the flight time needed to cover the target offset along inVel, and aDist is the
		// offset along gravity, so the start speed needed along gravity is aDist/t minus a·t/2.
		float vDist = Vector3.Dot(diff, inVel) / inVel.sqrMagnitude;

		Vector3 accelDir = _gravity;
		float accel = _gravity.magnitude;

		accelDir /= accel;
		float aDist = Vector3.Dot(accelDir, diff);

		float speed = aDist / vDist - 0.5f * accel * vDist;

		if ((_mode & Mode.ClampSpeed) != 0)
			speed = Mathf.Clamp(Mathf.Abs(speed), _speedRange.min, _speedRange.max) * Mathf.Sign(speed);

		return inVel + accelDir * speed;
	}

	bool GetAngleToTargetVel(Vector3 inVel, Vector3 target, out Vector3 V)
	{
		float dist = inVel.magnitude;
		Vector3 distDir = inVel / dist;

		Vector3 diff = target - transform.position;
		float velDist = Vector3.Dot(diff, distDir);

		float accel = _gravity.magnitude;
		Vector3 accelDir = _gravity / -accel;
		float accelDist = Vector3.Dot(diff, accelDir);

		float dSqr = dist * dist;

		// Discriminant of the launch-angle equation at fixed speed; a negative value means the
		// target is out of reach, so inVel is returned and scale mode may be tried instead.
		float val = dSqr * dSqr - accel * (accel * velDist * velDist + 2 * accelDist * dSqr);

		if (val < 0)
		{
			V = inVel;
			return false;
		}
		else
		{
			val = Mathf.Sqrt(val);
			
			float shUp = accel * velDist;
			float shLow = dSqr + val;
			float shOther = dSqr - val;
			// Of the two angle solutions, the larger one (the higher lob) is used.
			float shift = Mathf.Max(Mathf.Atan2(shLow, shUp), Mathf.Atan2(shOther, shUp));
			V = (distDir * Mathf.Cos(shift) + accelDir * Mathf.Sin(shift)) * dist;

			return true;
		}
	}

	public override Vector3 UpdateStartVelocity(Vector3 inVel, Projectile.ProjectileData data)
	{
		if (data.target != null)
		{
			Vector3 retVel;

			if ((_mode & Mode.AngleToTarget) != 0 && GetAngleToTargetVel(inVel, data.target.position, out retVel))
			{
				return retVel;
			}
			else if ((_mode & Mode.ScaleToTarget) != 0)
			{
				return GetScaleToTargetVel(inVel, data.target.position);
			}
		}

		// Without a target, ScaleUpSpeed scales _startVel by launch speed: speed 5 with the
		// default gives an upward 15.
		if ((_mode & Mode.ScaleUpSpeed) != 0)
			return inVel + _startVel * inVel.magnitude;
		else
			return inVel + _startVel;
	}

	public override Vector3 UpdateVelocity(Vector3 inVel)
	{
		return inVel + _gravity * Time.deltaTime;
	}

	#endregion

	#region Data

	[System.Flags]
	public enum Mode
	{
		None			= 0,
		ScaleUpSpeed	= 1,
		ScaleToTarget	= 1 << 1,
		AngleToTarget	= 1 << 2,
		ClampSpeed		= 1 << 3
	}

	#endregion
}
