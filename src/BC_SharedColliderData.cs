using UnityEngine;

/**************************************************************

// Much of the gui / shared data is stored in this class for easy handling
// To be inherited

***************************************************************/

public class BC_SharedColliderData: ScriptableObject {
	
	[SerializeField]
	private LayerMask _collidesWith = new LayerMask();
	
	[SerializeField]
	private LayerMask _addLayerMask = new LayerMask();

	
	
	/// <summary>
	/// This is the raw layer bitmask, where bit n stands for layer n. The default is 0, meaning no
	/// layers are selected.
	/// </summary>
	public int CollidesLayer {
		get { return _collidesWith.value; }
	}
	
	public int AddLayerMask {
		get { return _addLayerMask.value; }
	}
	
}
