using System;
using UnityEngine;
using UnityObject = UnityEngine.Object;

/**
 * \brief Base class for behaviours implement update interfaces.
 * 
 * UpdateBehaviour provides an inheritable base class for Component objects that
 * require regular interaction with the central ObjectUpdater instance. These objects
 * use Update/LateUpdate/FixedUpdate/PausableUpdate instead of their standard Unity
 * counterparts by way of the IUpdatable interfaces.
 * 
 * By inheriting from UpdateBehaviour you automatically gain the ability to add your
 * component to the ObjectUpdater instance, allowing you to access pausability if you
 * implement IPauseListener.
**/
public abstract class UpdateBehaviour : MonoBehaviour, IBaseUpdateable {
	private ObjectUpdater updInst;
	
	/// <summary>
	/// Subclasses choose a layer by overriding GetUpdatableLayer. The value must stay the same
	/// while the component is enabled.
	/// </summary>
	UpdatableLayer IBaseUpdateable.Layer { get { return GetUpdatableLayer(); } }
	protected virtual UpdatableLayer GetUpdatableLayer() { return null; }
	
	protected virtual void OnEnable() {
		// The null check keeps a repeated OnEnable from registering twice. Overrides must call
		// base.
		if(null == updInst) {
			updInst = ObjectUpdater.Instance;
			updInst.AddUpdatable(this);
		}
	}
	
	protected virtual void OnDisable() {
		if(null != updInst) {
			var tmpInst = updInst;
			// Cleared before removal, so re-entrant calls find nothing left to remove.
			updInst = null;
			tmpInst.RemoveUpdatable(this);
		}
	}

	/**
	 * \brief Whether the update layer of this object is paused.
	 * 
	 * Queries the update layer to determine whether this object is in the same
	 * state as the rest of the updates in that same update layer. This allows
	 * objects to continue interacting with the user interface (for instance, in
	 * an animation), while the menu or rest of the gameworld is paused.
	**/
	public bool IsUpdateLayerPaused {
		// Only valid while enabled. updInst is null otherwise.
		get { return updInst.IsPaused(GetUpdatableLayer()); }
	}
}
