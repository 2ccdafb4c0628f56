/*
 * Forwards a hit to the first SelectData entry whose filters match, and that first match ends the
 * search even if the entry has no result. With the Damage flag, the hit's damage data must match
 * the entry's damage; with the HitAngle flag, the hit point must lie inside a cone. A matched
 * entry passes the hit to its result listener alone, or to every listener on the result's object
 * in priority order. A hit that matches no entry returns true.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Ittle 2/Room/Hittables/Selector")]
public class RoomHitSelector : RoomHitListener
{
// Public Structures

	[System.Serializable]
	public class SelectData
	{
		[System.Flags]
		public enum Mode
		{
			None = 0,
			Damage = 1,
			HitAngle = 2,
		}

		public HitData.BaseDamage damage;
		[BitMask(typeof(Mode))] public Mode mode;
		public Vector3 normal = Vector3.zero;
		public float angle;
		public bool getResComps = true;
		public RoomHitListener result;
		private List<RoomHitListener> savedResComps;
		/// <summary>
		/// Sorts by descending Priority so that higher-priority listeners handle the hit first.
		/// </summary>
		private static System.Comparison<RoomHitListener> ct = (a, b) => b.Priority - a.Priority;

		#region Public Methods

		public List<RoomHitListener> GetResComps()
		{
			// The listener list is collected and sorted on first use, then reused for later hits.
			if (savedResComps == null)
			{
				savedResComps = new List<RoomHitListener>(result.GetComponents<RoomHitListener>());
				savedResComps.Sort(ct);
			}

			return savedResComps;
		}

		#endregion
	}
// Member Fields

	[SerializeField] SelectData[] _data;
	[SerializeField] Vector3 _rotOffset = Vector3.zero;

// Private Methods

	private bool MatchAngle(Vector3 P, Vector3 normal, float ang)
	{
		normal = transform.rotation * normal;
		Vector3 p = transform.position + transform.rotation * _rotOffset;
		Vector3 normDir = (P - p).normalized;
		// angle is the full cone width, so the check compares against the cosine of half of it.
		// For example, 90 gives cos 45° ≈ 0.707, so a hit direction within 45° of the rotated
		// normal passes.
		ang = Mathf.Cos(ang * Mathf.Deg2Rad * 0.5f);
		return Vector3.Dot(normDir, normal) > ang;
	}

// RoomHitListener Methods

	public override bool HandleHit(ref HitData data, ref HitResult inResult)
	{
		HitData.DamageInstance.Data[] dData = data.GetDamageData();

		for (int i = 0; i < _data.Length; i++)
		{
			SelectData cData = _data[i];

			//e.g. selecting for low damage meleee, and high damage explosions
			if ((cData.mode & SelectData.Mode.Damage) != 0 && !HitData.BaseDamage.Matches(_data[i].damage, dData, false))
				continue;

			//e.g. selecting for hits that are pointing at the objects cap orifice
			if ((cData.mode & SelectData.Mode.HitAngle) != 0 && !MatchAngle(data.Point, _data[i].normal, _data[i].angle))
				continue;

			if (cData.result != null)
			{
				if (cData.getResComps)
				{
					List<RoomHitListener> lst = cData.GetResComps();
					for (int c = 0; c < lst.Count; c++)
					{
						if (!lst[c].HandleHit(ref data, ref inResult))
							return false;
					}
				}
				else return cData.result.HandleHit(ref data, ref inResult);
			}
			return true;
		}

		//no match was made, default to true
		return true;
	}
}
