/*
 * Base for projectile hit modes. On enable it registers GotHit with the owner at the configured
 * priority. Each hit then plays the optional hit effect at the contact before delegating to the
 * subclass's HandleHit.
 */
using UnityEngine;

/// <summary>
/// Proj hit listener
/// </summary>

public abstract class ProjHitListener : ProjectileComponent
{
	#region Fields

	[SerializeField] private int _prio;
	[SerializeField] private BaseQuickEffect _hitEffect;

	#endregion

	#region Functions

	protected override sealed void DoEnable(Projectile owner)
	{
		owner.RegHitListener(_prio, GotHit);
	}

	private Projectile.HitResult GotHit(AttackUtility.HitInput input)
	{
		if (_hitEffect != null)
		{
			BaseQuickEffect.EffectData effData = new BaseQuickEffect.EffectData();
			effData.pos = input.point;
			effData.normal = input.normal;

			EffectFactory.Instance.PlayQuickEffect(_hitEffect, effData);
		}

		return HandleHit(input);
	}

	protected abstract Projectile.HitResult HandleHit(AttackUtility.HitInput input);

	#endregion
}
