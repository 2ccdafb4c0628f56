/*
 * Applies the projectile's damage to whatever it hits through the default hit function, then maps
 * the outcome to a projectile hit result.
 */
using UnityEngine;

/// <summary>
/// Proj hit damaging
/// </summary>

[AddComponentMenu("Ittle 2/Projectiles/Modes/Proj hit damaging")]
public class ProjHitDamaging : ProjHitListener
{
	#region Fields

	[SerializeField] private Projectile.HitResult _hitResult;
	/// <summary>
	/// Hits on these layers return CancelStop whether or not damage landed.
	/// </summary>
	[SerializeField] private LayerMask _cancelStopLayer;

	HitData currHitData;

	#endregion

	#region Functions

	protected override void DoActivate(Projectile.ProjectileData data, float speed)
	{
		currHitData = data.damage;
	}

	protected override Projectile.HitResult HandleHit(AttackUtility.HitInput input)
	{
		// The hit data taken at activation is reset with this contact's point and normal before
		// each use.
		currHitData.QuickReset(input.point, input.normal);
		HitResult result;
		Hittable hit;

		int mask = 1 << input.gameObject.layer;

		if (AttackUtility.DefaultHitFunc(currHitData, input.gameObject, owner.CurrentData.owner, out result, out hit))
		{
			if ((mask & _cancelStopLayer) != 0)
				return Projectile.HitResult.CancelStop;
			else
				return _hitResult;
		}
		else
		{
			if ((mask & _cancelStopLayer) != 0)
				return Projectile.HitResult.CancelStop;
			else
				return Projectile.HitResult.Neutral;
		}
	}

	#endregion
}
