/*
 * Treats an object as active when its GameObject is active in the hierarchy and its nearest parent
 * GuiInteractionLayer, if any, is active.
 */
using UnityEngine;

public abstract class GuiLayerTagObject : MonoBehaviour {
	
	private GuiInteractionLayer interlayer;

	private bool checkedLayer;
	
	private GuiInteractionLayer RealLayer { get {
			// The flag caches even a null lookup, so the parent search runs once.
			if (!checkedLayer) {
				checkedLayer = true;
				interlayer = TransformUtility.FindInParents<GuiInteractionLayer>(transform);
			}
			return interlayer;
		}
	}
	
	private bool LayerActive() {
		GuiInteractionLayer layer = RealLayer;
		return layer == null || layer.IsActive;
	}
	
	public bool IsActive { get {
			return gameObject.activeInHierarchy && LayerActive ();
		} }
}
public class GuiCancelObjectTag : GuiLayerTagObject {
}
