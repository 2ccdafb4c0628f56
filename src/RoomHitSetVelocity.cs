using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Hittables/Hit set velocity")]
public class RoomHitSetVelocity : RoomHitListener
{
// Member Fields

	[SerializeField] DamageType[] _dmgTypes;
	[SerializeField] float _addVel;	//no multiplier involved
	[SerializeField] float _scaleVel = 1F;		//this one goes through the "multiplier"
	[SerializeField] bool _invertDmg;
	[SerializeField] Rigidbody _realBody;
	[SerializeField] BC_Body _betterBody;

// Private Methods

	private static bool ContainsType(DamageType type, DamageType[] types)
	{
		for (int i = types.Length - 1; i >= 0; i--)
		{
			if (types[i] == type)
				return true;
		}

		return false;
	}

	private void HandleDmg(Vector3 P, float dmg)
	{
		Vector3 dir = transform.position - P;
		// The push grows with damage and falls off with squared distance. The 0.5 keeps it finite
		// at the centre. For example, with addVel 0, scale 1, damage 2 and distance 1, the push is
		// 2/1.5 ≈ 1.33.
		dir *= (_addVel + dmg * _scaleVel) / (0.50F + dir.sqrMagnitude);

		if (_realBody != null)
			_realBody.AddForceAtPosition(dir, P, ForceMode.VelocityChange);
		if (_betterBody != null)
			_betterBody.Velocity += dir;
	}

// RoomHitListener Methods

	public override bool HandleHit(ref HitData data, ref HitResult inResult)
	{
		HitData.DamageInstance.Data[] dData = data.GetDamageData();

		// At most one push per hit: the last matching entry wins.
		for (int i = dData.Length - 1; i >= 0; i--)
		{
			if (ContainsType(dData[i].type, _dmgTypes) && !_invertDmg)
			{
				HandleDmg(data.Point, dData[i].damage);
				return true;
			}
		}

		// With _invertDmg the first damage entry drives the push, unless its type is in the
		// list.
		if (_invertDmg && dData.Length > 0 && !ContainsType(dData[0].type, _dmgTypes))
			HandleDmg(data.Point, dData[0].damage);

		return true;
	}
}
