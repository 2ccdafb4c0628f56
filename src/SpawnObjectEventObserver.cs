/*
 * Spawns a copy of a room object at this transform's position when the event activates or fires.
 * The position can be rounded to whole units, and the copy can take this transform's rotation.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Spawn object observer")]
public class SpawnObjectEventObserver : RoomEventObserver
{
	[SerializeField]
	private RoomObject _object;
	[SerializeField]
	private bool _inheritTransform = true;
	[SerializeField]
	private bool _respawn;
	[SerializeField]
	private bool _gridSnap;
	private bool didSpawn;
		
	private static Vector3 GridSnap(Vector3 P)
	{
		// Each axis rounds to the nearest integer; e.g. (1.4, 0, 2.6) becomes (1, 0, 3).
		// Mathf.Round sends exact halves to the even number, so 2.5 becomes 2.
		P.x = Mathf.Round(P.x);
		P.y = Mathf.Round(P.y);
		P.z = Mathf.Round(P.z);
		return P;
	}
		
	private void DoSpawn()
	{
		if (!this.didSpawn)
		{
			// Without _respawn, didSpawn latches after the first spawn, so later fires do nothing
			// until OnReset clears it.
			if (!this._respawn)
			{
				this.didSpawn = true;
			}
			Vector3 position = base.transform.position;
			if (this._gridSnap)
			{
				position = SpawnObjectEventObserver.GridSnap(position);
			}
			RoomObject @object = RoomObjectFactory.Instance.GetObject(this._object, position);
			if (this._inheritTransform)
			{
				@object.transform.rotation = base.transform.rotation;
			}
		}
	}
		
	protected override void OnFire(bool fast)
	{
		this.DoSpawn();
	}
		
	protected override void OnActivate(bool activate)
	{
		if (activate)
		{
			this.DoSpawn();
		}
	}
		
	protected override void OnReset()
	{
		this.didSpawn = false;
	}
}
