/*
 * Pushes objects that have a Pushable component along the projectile's direction by power times
 * _baseDist. It returns the configured result only when the push was allowed.
 */
using UnityEngine;

/// <summary>
/// Proj hit pushing
/// </summary>

[AddComponentMenu("Ittle 2/Projectiles/Modes/Proj hit pushing")]
public class ProjHitPushing : ProjHitListener
{
	#region Fields

	[SerializeField] private Projectile.HitResult _hitResult;
	[SerializeField] private bool _floatPush = true;
	[SerializeField] private float _baseDist = 1;
	[SerializeField] private bool _rectifyNormal = true;

	#endregion

	#region Functions

	protected override Projectile.HitResult HandleHit(AttackUtility.HitInput input)
	{
		Pushable pushable = input.gameObject.GetComponent<Pushable>();

		if (pushable != null)
		{
			Projectile.ProjectileData data = owner.CurrentData;
			Pushable.PushMode mode = _floatPush ? Pushable.PushMode.FloatAdjust : Pushable.PushMode.RigidAdjust;

			Vector3 dir = data.dir;

			// When the direction grazes the surface (|cos| under 0.5), it is bent into the surface
			// by subtracting the normal; direction (1,0,0) against normal (0,0,1) pushes along
			// about (0.71,0,-0.71).
			if (_rectifyNormal &&
				Mathf.Abs(Vector3.Dot(dir, input.normal)) < 0.5f)
			{
				dir = (data.dir - input.normal).normalized;
			}

			Pushable.PushData pushData = new Pushable.PushData(dir, data.power * _baseDist, mode, owner);

			if (pushable.CanBePushed(pushData))
			{
				pushable.DoPush(pushData);
				return _hitResult;
			}
		}

		return Projectile.HitResult.Neutral;
	}

	#endregion
}
