/*
 * Lets a projectile pass through Teleporting objects. On a hit it asks the teleporter to move it.
 * The ITeleportable side then relocates the projectile, optionally rotates its direction, and
 * re-sends its data to the owner.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Projectiles/Modes/Proj hit teleportable")]
public class ProjHitTeleportable : ProjHitListener, ITeleportable
{
	[SerializeField] private BaseQuickEffect _inEffect;
	[SerializeField] private BaseQuickEffect _outEffect;

	BaseQuickEffect ITeleportable.OverrideInEffect { get { return _inEffect; } }
	BaseQuickEffect ITeleportable.OverrideOutEffect { get { return _outEffect; } }

	/// <summary>
	/// Reports success in every case; the position is adjusted from the current one before the
	/// direction is optionally transformed.
	/// </summary>
	bool ITeleportable.Teleport(Teleporting.Data data)
	{
		transform.position = data.GetAdjustedTarget(transform.position);

		if (data.rotate)
		{
			Projectile.ProjectileData pData = owner.CurrentData;
			pData.dir = data.GetTransformedDir(pData.dir);
			owner.UpdateData(pData);
		}
		else
		{
			owner.UpdateData(owner.CurrentData);
		}

		return true;
	}

	void ITeleportable.GetTeleportVector(out Vector3 dir, out Vector3 pos)
	{
		dir = owner.CurrentData.dir;
		pos = owner.transform.position;
	}

	protected override Projectile.HitResult HandleHit(AttackUtility.HitInput input)
	{
		Teleporting teleporting = input.gameObject.GetComponent<Teleporting>();

		// A teleport that returns false leaves the hit Neutral.
		if (teleporting && teleporting.Teleport(this))
			return Projectile.HitResult.CancelStop;

		return Projectile.HitResult.Neutral;
	}
}
