/*
 * Merges two colliding projectiles whose combining tags match. Their powers are summed. Below both
 * sides' maximum, a new _combineResult projectile is spawned at this one's position. Otherwise a
 * max-power action runs instead. In both cases the other projectile is deactivated and this one is
 * force-stopped.
 */
using UnityEngine;

/// <summary>
/// Proj hit combining
/// </summary>

[AddComponentMenu("Ittle 2/Projectiles/Modes/Proj hit combining")]
public class ProjHitCombining : ProjHitListener
{
	#region Fields

	[SerializeField] private string _tag;
	[SerializeField] private string[] _addCombineTags;

	[SerializeField] private Projectile _combineResult;

	[SerializeField] private float _maxPower = 5;
	[SerializeField] private GameAction _onMaxPower;
	[SerializeField] private float _actionPower = -1;

	/// <summary>
	/// Activation time; the projectile activated later (larger value) supplies the direction of the
	/// merged shot.
	/// </summary>
	float age;

	#endregion

	#region Functions

	protected override void DoActivate(Projectile.ProjectileData data, float speed)
	{
		age = Time.time;
	}

	/// <summary>
	/// Checks the primary tag first, then each extra tag; _addCombineTags is expected to be
	/// assigned.
	/// </summary>
	bool TagMatch(string tag)
	{
		if (tag == _tag)
			return true;

		for (int i = 0; i < _addCombineTags.Length; ++i)
		{
			if (_addCombineTags[i] == tag)
				return true;
		}

		return false;
	}

	protected override Projectile.HitResult HandleHit(AttackUtility.HitInput input)
	{
		ProjHitCombining otherComb = input.gameObject.GetComponent<ProjHitCombining>();

		if (otherComb && TagMatch(otherComb._tag))
		{
			Projectile.ProjectileData data = owner.CurrentData;
			Projectile.ProjectileData otherData = otherComb.owner.CurrentData;
			
			Vector3 inDir = (age > otherComb.age) ? data.dir : otherData.dir;

			// Powers 2 and 2 give 4, which combines under the default maximum of 5; powers 3 and 2
			// give 5 and trigger the action instead.
			float power = data.power + otherData.power;

			if (power < _maxPower && power < otherComb._maxPower)
			{
				/* Perform combination */
				Projectile.ProjectileData newData = new Projectile.ProjectileData(data.damage, data.traceLayer, inDir, data.owner, power, null);
				ProjectileFactory.Instance.GetProjectile(_combineResult, null, transform.position, newData);
			}
			else
			{
				/* Perform action */
				GameAction action = _onMaxPower ?? otherComb._onMaxPower;

				// The action comes from this side first and falls back to the other's. The power
				// becomes this side's _actionPower if it is non-negative, else the other side's,
				// else the summed power is kept.
				if (action != null)
				{
					if (_actionPower >= 0) power = _actionPower;
					else if (otherComb._actionPower >= 0) power = otherComb._actionPower;

					GameAction.ActionData actionData = new GameAction.ActionData(transform.position, power, null, data.owner);
					action.Execute(actionData);
				}
			}

			otherComb.owner.Deactivate();
			return Projectile.HitResult.ForceStop;
		}
		else
		{
			return Projectile.HitResult.Neutral;
		}
	}

	#endregion
}
