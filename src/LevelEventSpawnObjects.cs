/*
 * Spawns random prefabs at random spots around a named entity, spread over event progress so that
 * _count spawns happen per unit of event time.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Level/Level event comps/Level event spawn objects")]
public class LevelEventSpawnObjects : LevelEventComp
{
	[SerializeField] private RoomObject[] _prefabs;
	[SerializeField] private string _nearEnt;
	[SerializeField] private Range _radius;
	[SerializeField] private LayerMask _traceLayer;
	[SerializeField] private LayerMask _floorLayer;
	[SerializeField] private int _count = 1;

	private float prevT;

	private void DoSpawn()
	{
		Entity ent = EntityTag.GetEntityByName(_nearEnt);
		if (ent != null)
		{
			Vector3 basePos = ent.WorldPosition;
			Vector3 offset = Random.onUnitSphere;
			// The offset is flattened to the horizontal plane before normalizing, so its length
			// equals the random radius.
			offset.y = 0f;
			offset = offset.normalized * _radius.randomValue;
			basePos += offset;

			if (_floorLayer.value != 0)
			{
				PhysicsUtility.GetFloorPoint(basePos, 1f, 5f, _floorLayer.value, out basePos);
			}
			// A zero trace layer skips the overlap check; otherwise a blocked spot drops this
			// spawn without retrying.
			if (_traceLayer.value == 0 || !PhysicsUtility.CheckSphere(basePos, 0.25f, _traceLayer.value, false))
			{
				RoomObject prefab = _prefabs[Random.Range(0, _prefabs.Length)];
				RoomObjectFactory.Instance.GetObject(prefab, basePos);
			}
		}
	}

	protected override void DoStartEvent(float startTime)
	{
		prevT = startTime;
	}

	protected override void DoUpdateEvent(float t)
	{
		// Spawns one object for each integer step of t*_count crossed since the last update, e.g.
		// _count 5 going from t 0.1 to 0.5 moves from floor 0 to floor 2, giving two spawns.
		int prevN = Mathf.FloorToInt(prevT * _count);
		int curN = Mathf.FloorToInt(t * _count);
		for (int i = prevN; i < curN; i++)
		{
			DoSpawn();
		}
		prevT = t;
	}
}
