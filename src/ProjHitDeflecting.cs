using UnityEngine;

/// <summary>
/// Proj hit deflecting
/// </summary>

[AddComponentMenu("Ittle 2/Projectiles/Modes/Proj hit deflecting")]
public class ProjHitDeflecting : ProjHitListener
{
	#region Fields

	[SerializeField] private bool _clearOwner;
	[SerializeField] private bool _switchOwner = true;

	#endregion

	#region Functions

	protected override Projectile.HitResult HandleHit(AttackUtility.HitInput input)
	{
		Projectile otherProj = input.gameObject.GetComponent<Projectile>();

		if (otherProj)
		{
			/* Deflect other projectile */
			Projectile.DeflectResult deflectResult = otherProj.SendDeflectEvent(owner);

			// Only the Neutral response redirects the other shot, which may handle the deflect
			// itself.
			if (deflectResult == Projectile.DeflectResult.Neutral)
			{
				Projectile.ProjectileData data = otherProj.CurrentData;

				data.dir = owner.CurrentData.dir;
				// _clearOwner takes precedence over _switchOwner.
				if (_clearOwner)
					data.owner = null;
				else if (_switchOwner)
					data.owner = owner.CurrentData.owner;

				otherProj.UpdateData(data);
			}

			// This projectile stops on any projectile contact, even if the other was not
			// redirected.
			return Projectile.HitResult.ForceStop;
		}
		else
		{
			return Projectile.HitResult.Neutral;
		}
	}

	#endregion
}
