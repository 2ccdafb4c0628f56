/*
 * Removes one layer from a collider's collision mask for a while and restores the mask it had when
 * the helper was built. The restore happens either at once or through ColliderResetTracker with
 * the stored offset. As a struct, each copy keeps its own ignore state.
 */
using UnityEngine;

public struct CollisionResetHelper
{
	BC_Collider collider;
	Vector3 offset;
	int collStartLayer;
	int currIgnoreLayer;

	public CollisionResetHelper( BC_Collider collider, Vector3 offset )
	{
		this.collider = collider;
		this.offset = offset;
		this.collStartLayer = collider.CollidesLayer;
		this.currIgnoreLayer = 0;
	}

	public bool Valid
	{
		get { return collider != null; }
	}

	public void SetIgnoreLayer( int layer )
	{
		if ( collider != null && layer != 0 )
		{
			currIgnoreLayer = layer;
			// Clears only the ignored bits from the starting mask. For example, start 0b0111 with
			// layer 0b0010 gives 0b0101.
			int inverse = collStartLayer & ~layer;
			collider.CollidesLayer = inverse;
		}
	}

	public void ResetLayer( bool immediately=false )
	{
		if ( collider != null && currIgnoreLayer != 0 )
		{
			if ( immediately )
			{
				collider.CollidesLayer = collStartLayer;
			}
			else
			{
				ColliderResetTracker.Instance.TrackCollider( collider, offset, collStartLayer, currIgnoreLayer );
			}
			// Zeroing this makes a second ResetLayer call do nothing until SetIgnoreLayer is
			// called again.
			currIgnoreLayer = 0;
		}
	}
}
