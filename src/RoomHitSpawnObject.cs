/*
 * On any hit, spawns _prefab at this object's position through RoomObjectFactory and, when
 * _replacesOwner is set, reports the new object as the owner's replacement. HandleHit always
 * returns true.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Hittables/Room hit spawn object")]
public class RoomHitSpawnObject : RoomHitListener
{
// Member Fields

	[SerializeField] RoomObject _prefab;
	[SerializeField] bool _replacesOwner = true;

	public override bool HandleHit(ref HitData data, ref HitResult inResult)
	{
		RoomObject obj = RoomObjectFactory.Instance.GetObject(_prefab, transform.position);
		if (_replacesOwner) owner.SendReplaced(obj);
		return true;
	}
}
