using UnityEngine;

// this class will spawn the hide plane on finish interpolation isIn=true during a transition, and despawn it when either isIn=false or disabled
public class HidePlaneInterpolator : GeneralInterpolator
{
	[SerializeField] private RoomHiderPlanes _planes;

	private LevelRoom room;

	private RoomHiderPlanes currPlanes;

	void OnDisable()
	{
		// Planes are freed only while this instance is still their owner.
		if (currPlanes != null && currPlanes.Owner == this) {
			currPlanes.Free ();
			currPlanes = null;
		}
	}

	protected override void DoStartInterpolation (bool isIn)
	{
		if (!isIn && currPlanes != null && currPlanes.Owner == this) {
			currPlanes.Free ();
			currPlanes = null;
		}
	}

	protected override void DoFinishInterpolation (bool isIn, bool isTransition)
	{
		if (isIn && isTransition) {
			currPlanes = RoomHiderPlanes.GetFromPrefab( _planes, this);

			// The room is found once from the parents and cached.
			if (room == null) {
				room = transform.FindInParents<LevelRoom> ();
			}

			currPlanes.Apply (room);
		}
	}


}
