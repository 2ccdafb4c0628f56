/*
 * Temporarily keeps colliders on a collision layer and gives each back its wanted layer once a
 * local point on it stops overlapping a check layer. TrackCollider builds a Tracker and tests it
 * at once. If the point is already clear, the layer is restored straight away; otherwise the
 * tracker joins the list that Update polls every frame. OnDestroy restores all pending colliders
 * so none is left on the temporary layer.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColliderResetTracker : MonoBehaviour 
{
	private static ColliderResetTracker instance;
	
	private List<Tracker> trackers = new List<Tracker>();

	public static ColliderResetTracker Instance
	{
		get
		{
			if(instance == null)
			{
				// Found or created through the system root on first access, then cached.
				instance = SystemRoot.FindOrMakeSystemObject<ColliderResetTracker>("ColliderResetTracker");
			}
			return instance;
		}
	}

	private class Tracker
	{
		private Transform     transform;
		private BC_Collider   collider;
		private Vector3       offset;
		private int           wantedLayer;
		private int           checkLayer;

		public Tracker(BC_Collider collider, Vector3 offset, int wantedLayer, int checkLayer)
		{
			this.collider = collider;
			this.wantedLayer = wantedLayer;
			this.checkLayer = checkLayer;
			this.offset = offset;
			this.transform = collider.transform;
		}

		public void Reset()
		{
			if(collider != null)
			{
				collider.CollidesLayer = wantedLayer;
				collider = null;
				transform = null;
			}
		}

		public bool Check()
		{
			// A tracker that was already reset, or whose collider or transform is gone, counts as
			// finished so it gets dropped.
			if(collider == null || transform == null) return true;

			// The offset is in the collider's local space, so the tested point moves and rotates
			// with the object.
			Vector3 realPos = transform.TransformPoint(offset);
			BC_OverlapHit hit;
			if(!BC_Tracing.Instance.OverlapPoint(realPos, out hit, checkLayer, false))
			{
				// we are not overlapping with the layer, no need to keep the tracker.
				return true;
			}
			return false;
		}
	}

	private void OnDestroy()
	{
		for(int i = trackers.Count - 1; i >= 0; --i)
		{
			trackers[i].Reset();
		}
		trackers.Clear();
	}

	private void Update()
	{
		// Walks backwards so RemoveAt does not shift entries that have not been visited yet.
		for(int i = trackers.Count - 1; i >= 0; --i)
		{
			Tracker t = trackers[i];
			if(t.Check())
			{
				trackers.RemoveAt(i);
				t.Reset();
			}
		}
	}

	public void TrackCollider(BC_Collider collider, Vector3 offset, int wantedLayer, int checkLayer)
	{
		Tracker t = new Tracker(collider, offset, wantedLayer, checkLayer);
		if(!t.Check())
		{
			trackers.Add(t);
		}
		else
		{
			t.Reset();
		}
    }
}
