/*
 * Reflects the owning projectile off objects that have a Reflective component and lie outside the
 * ignore layers, counting bounces per activation. The outgoing direction may be snapped to allowed
 * angles, and the projectile may be recentered on the reflector, before the new direction is sent
 * to the owner.
 */
using UnityEngine;

/// <summary>
/// Proj hit bouncing
/// </summary>

[AddComponentMenu("Ittle 2/Projectiles/Modes/Proj hit bouncing")]
public class ProjHitBouncing : ProjHitListener
{
	#region Fields

	/// <summary>
	/// Zero or less means unlimited bounces; with 3, the third bounce returns ForceStop instead of
	/// reflecting.
	/// </summary>
	[SerializeField] private int _bounceCount = 0;
	[SerializeField] private LayerMask _ignoreLayer;

	private int counter;

	#endregion

	#region Functions

	protected override void DoActivate(Projectile.ProjectileData data, float speed)
	{
		counter = 0;
	}

	protected override Projectile.HitResult HandleHit(AttackUtility.HitInput input)
	{
		Reflective otherRef = input.gameObject.GetComponent<Reflective>();

		int mask = 1 << input.gameObject.layer;

		if (otherRef && (mask & _ignoreLayer) == 0)
		{
			++counter;

			if (_bounceCount > 0 && counter >= _bounceCount)
				return Projectile.HitResult.ForceStop;

			Projectile.ProjectileData data = owner.CurrentData;
			Vector3 inDir = data.dir;
			Vector3 outDir = Vector3.Reflect(inDir, input.normal);

			if (otherRef.SnapAngle > 0)
			{
				float otherSnap = otherRef.SnapAngle;
				float maxDot = 0;
				Vector3 reflectDir = outDir;

				// Scans XZ-plane lines at multiples of SnapAngle below 180 degrees and keeps the
				// one most aligned with outDir, flipped to point the same way; a SnapAngle of 90
				// leaves only the x and z axes as candidates.
				for (float degree = 0; degree < 180; degree += otherSnap)
				{
					float rad = degree * Mathf.Deg2Rad;
					float cos = Mathf.Cos(rad);
					float sin = Mathf.Sin(rad);

					Vector3 dir = Vector3.right * cos + Vector3.forward * sin;
					float dot = Vector3.Dot(dir, outDir);

					if (Mathf.Abs(dot) > maxDot)
					{
						maxDot = Mathf.Abs(dot);
						reflectDir = Mathf.Sign(dot) < 0 ? -dir : dir;
					}
				}

				outDir = reflectDir;
			}

			// Only a near-right-angle turn (|cos| under 0.25) recenters: the projectile moves to
			// the reflector's XZ center, then out along outDir by its former horizontal distance.
			if (otherRef.CenterSnap && Mathf.Abs(Vector3.Dot(data.dir, outDir)) < 0.25f)
			{
				Vector3 pos = transform.position;
				Vector3 otherPos = otherRef.transform.position;

				Vector3 diff = otherPos - pos;
				diff.y = 0;

				pos.x = otherPos.x;
				pos.z = otherPos.z;

				transform.position = pos + outDir * diff.magnitude;
			}

			data.dir = outDir;
			owner.UpdateData(data);

			return Projectile.HitResult.CancelStop;
		}
		else
		{
			return Projectile.HitResult.Neutral;
		}
	}

	#endregion
}
