using System;
using UnityEngine;
using System.Collections.Generic;

/**
 * System for updating behaviours and allowing pausing of updating behaviours.
**/
public class ObjectUpdater : MonoBehaviour {
	
	//Private

	private static Dictionary<Type, TypeCaps> typeCapsLookup = new Dictionary<Type, TypeCaps>();
	/// <summary>
	/// Placeholder written over removed entries while a list is being iterated. It goes into all
	/// four list kinds, and compaction removes it by reference.
	/// </summary>
	private static readonly DummyUpdatable NullUpdater = new DummyUpdatable();
	private static int ToInt(bool b) { return b ? 1 : 0; }
	
	/**
	 * Determine the appropriate TypeCaps for a given object.
	 * Stores the result in a lookup based on the type of the object.
	**/
	private static TypeCaps GetCapsForObject(object obj) {
		
		// A null obj throws here. Caps are cached per runtime type because interface membership
		// depends only on the type.
		Type type = obj.GetType();
		TypeCaps caps;
		
		if(!typeCapsLookup.TryGetValue(type, out caps)) {
			
			// Each interface sets one bit: update 1, late 2, fixed 4, pause 8. For example,
			// IUpdatable plus IPauseListener gives 1 + 8 = 9.
			bool update = obj is IUpdatable;
			bool late = obj is ILateUpdatable;
			bool fixedupdate = obj is IFixedUpdatable;
			bool pausable = obj is IPauseListener;

			//Select a TypeCaps instance based on the object's actual type
			switch(ToInt(update) + ToInt(late)*2 + ToInt(fixedupdate)*4 + ToInt(pausable)*8) {
				// No update interface at all, so add and remove do nothing.
				case(0):
					caps = DummyCaps.Instance;
					break;
				
				case(1):
					caps = UpdateCaps.Instance;
					break;
					
				case(2):
					caps = LateCaps.Instance;
					break;
					
				case(4):
					caps = FixedCaps.Instance;
					break;
					
				case(8):
					caps = PauseCaps.Instance;
					break;
					
				// Any sum with two or more bits set, such as 3, 9 or 15, lands here.
				default:
					// Built from the first object of this type. That is valid for every later
					// object of the type, since the checks depend only on type.
					caps = new CompoundCaps(obj);
					break;
			}
			
			typeCapsLookup.Add(type, caps);
		}
		
		return caps;
	}
	
	/**
	 * Static instance of the ObjectUpdater object.
	 * Accessed by the Instance property.
	**/
	private static ObjectUpdater instance = null;
	
	
	
	
	//Public

	/**
	 * PauseTag objects are generated from requesting a pause from the ObjectUpdater.
	 * Releasing the PauseTag will allow the ObjectUpdater to resume from a pause,
	 * provided there are no other PauseTags requested.
	**/
	public class PauseTag {
		private UpdateLayer owner;
		public PauseTag(UpdateLayer owner) {
			this.owner = owner;
		}

		/// <summary>
		/// The owner is cleared before notifying it, so a second Release does nothing and cannot
		/// unpause a layer twice.
		/// </summary>
		public void Release() {
			UpdateLayer tmpOwner = owner;
			owner = null;
			if(null != tmpOwner) {
				tmpOwner.ReleaseTag(this);
			}
		}
	}
	
	/// <summary>
	/// Objects whose Layer is null, and layers with no parent, hang off this root.
	/// </summary>
	private UpdateLayer rootLayer = new UpdateLayer(null);
	private Dictionary<UpdatableLayer, UpdateLayer> layerStates = new Dictionary<UpdatableLayer, UpdateLayer>();
	
	/**
	 * \brief Adds the given object to this object's updater.
	 * 
	 * This method is the standard way of requesting updates for an object.
	 * 
	 * The appropriate update method will be polled on the object depending on the
	 * IUpdatable interface it implements.
	 * 
	 * \param obj The object that will be updated.
	**/
	public void AddUpdatable(object obj) {
		GetCapsForObject(obj).AddObj(this, obj);
	}

	/**
	 * \brief Removes the given updatable object from this object's updater.
	 * 
	 * Despite the parameter type, objects are accepted if they implement any of
	 * the IUpdatable, IFixedUpdatable, ILateUpdatable, or IPauseListener
	 * interfaces.
	**/
	public void RemoveUpdatable(object obj) {
		GetCapsForObject(obj).RemoveObj(this, obj);
	}

	/**
	 * \brief Requests a pause on this object.
	 * 
	 * \return A pause tag.
	 * 
	 * This method returns a PauseTag, which correctly handles multiple requests
	 * for pausing of the object. Multiple pause requests are rare, can arise
	 * from layered menus, intermittent pausing, etc, but should not end
	 * prematurely. When this tag is released, the system will decrement its
	 * internal counter and unpause accordingly.
	**/
	public PauseTag RequestPause(UpdatableLayer layer = null) {
		return GetLayerState(layer).RequestPause();
	}
	
	/**
	 * \brief Checks whether this object is presently paused.
	**/
	public bool IsPaused(UpdatableLayer layer = null) {
		return GetLayerState(layer).IsPaused;
	}

	/// <summary>
	/// Creates layer state on first use. The parent chain is built first so the new layer registers
	/// as a child of its parent's state.
	/// </summary>
	private UpdateLayer GetLayerState(UpdatableLayer layer) {
		if(null == layer) { return rootLayer; }
		
		UpdateLayer state;
		if(!layerStates.TryGetValue(layer, out state)) {
			state = new UpdateLayer(GetLayerState(layer.Parent));
			layerStates[layer] = state;
		}
		return state;
		
	}

	//Update add/remove methods. The layer adds to both the waiting
	//and updating boxes, in case an object is added or removed inside of an Update loop.

	private void AddUpdate(IUpdatable obj) {
		// Layer is read again on removal. It must return the same layer for as long as the object
		// is registered, or removal looks in the wrong layer.
		GetLayerState(obj.Layer).AddUpdate(obj);
	}
	private void RemUpdate(IUpdatable obj) {
		GetLayerState(obj.Layer).RemUpdate(obj);
	}
	private void AddFixed(IFixedUpdatable obj) {
		GetLayerState(obj.Layer).AddFixed(obj);
	}
	private void RemFixed(IFixedUpdatable obj) {
		GetLayerState(obj.Layer).RemFixed(obj);
	}
	private void AddLate(ILateUpdatable obj) {
		GetLayerState(obj.Layer).AddLate(obj);
	}
	private void RemLate(ILateUpdatable obj) {
		GetLayerState(obj.Layer).RemLate(obj);
	}
	private void AddPause(IPauseListener obj) {
		GetLayerState(obj.Layer).AddPause(obj);
	}
	private void RemPause(IPauseListener obj) {
		GetLayerState(obj.Layer).RemPause(obj);
	}
	

	//Update methods
	
	private void Update() {
		// Only the root is driven by Unity. Child layers run through it, so a paused ancestor also
		// stops its whole subtree.
		rootLayer.Update();
	}

	private void FixedUpdate() {
		rootLayer.FixedUpdate();
	}

	private void LateUpdate() {
		// A regular late update respects pause. Only SetPause forces one.
		rootLayer.LateUpdate(false);
	}

	/**
	 * \brief Property that retrieves the ObjectUpdater.
	**/
	public static ObjectUpdater Instance {
		get {
			if(instance == null) {
				instance = SystemRoot.FindOrMakeSystemObject<ObjectUpdater>("UpdateSystem", false);
				// Keeps the updater and its registrations across scene loads.
				DontDestroyOnLoad(instance);
			}
			return instance;
		}
	}
	
	/**
	 * \brief Retrieve the instance of ObjectUpdater without creating one.
	 */
	public static ObjectUpdater WeakInstance {
		// Null until Instance has been read once.
		get { return instance; }
	}
	
	//Capabilities data - some tricks to do fast virtual calls on any object based on its underlying type.
	private abstract class TypeCaps {
		public abstract void AddObj(ObjectUpdater owner, object obj);
		public abstract void RemoveObj(ObjectUpdater owner, object obj);
	}
	
	private class DummyCaps : TypeCaps {
		public static readonly TypeCaps Instance = new DummyCaps();
		
		public override void AddObj(ObjectUpdater owner, object obj) {
		}

		public override void RemoveObj(ObjectUpdater owner, object obj) {
		}
	}
	
	private class UpdateCaps : TypeCaps {
		public static readonly TypeCaps Instance = new UpdateCaps();

		public override void AddObj(ObjectUpdater owner, object obj) {
			owner.AddUpdate((IUpdatable)obj);
		}

		public override void RemoveObj(ObjectUpdater owner, object obj) {
			owner.RemUpdate((IUpdatable)obj);
		}
	}
	
	private class LateCaps : TypeCaps {
		public static readonly TypeCaps Instance = new LateCaps();
		
		public override void AddObj(ObjectUpdater owner, object obj) {
			owner.AddLate((ILateUpdatable)obj);
		}

		public override void RemoveObj(ObjectUpdater owner, object obj) {
			owner.RemLate((ILateUpdatable)obj);
		}
	}
	
	private class FixedCaps : TypeCaps {
		public static readonly TypeCaps Instance = new FixedCaps();
		
		public override void AddObj(ObjectUpdater owner, object obj) {
			owner.AddFixed((IFixedUpdatable)obj);
		}

		public override void RemoveObj(ObjectUpdater owner, object obj) {
			owner.RemFixed((IFixedUpdatable)obj);
		}
	}

	private class PauseCaps : TypeCaps {
		public static readonly TypeCaps Instance = new PauseCaps();
		
		public override void AddObj(ObjectUpdater owner, object obj) {
			owner.AddPause((IPauseListener)obj);
		}

		public override void RemoveObj(ObjectUpdater owner, object obj) {
			owner.RemPause((IPauseListener)obj);
		}
	}

	/// <summary>
	/// Fans out to each interface's lists. Interfaces the type lacks get the no-op DummyCaps.
	/// </summary>
	private class CompoundCaps : TypeCaps {
		private TypeCaps updateCaps, lateCaps, fixedCaps, pauseCaps;
		public CompoundCaps(object obj) {
			updateCaps = (obj is IUpdatable) ? UpdateCaps.Instance : DummyCaps.Instance;
			lateCaps = (obj is ILateUpdatable) ? LateCaps.Instance : DummyCaps.Instance;
			fixedCaps = (obj is IFixedUpdatable) ? FixedCaps.Instance : DummyCaps.Instance;
			pauseCaps = (obj is IPauseListener) ? PauseCaps.Instance : DummyCaps.Instance;
		}
		public override void AddObj(ObjectUpdater owner, object obj) {
			updateCaps.AddObj(owner, obj);
			lateCaps.AddObj(owner, obj);
			fixedCaps.AddObj(owner, obj);
			pauseCaps.AddObj(owner, obj);
		}

		public override void RemoveObj(ObjectUpdater owner, object obj) {
			updateCaps.RemoveObj(owner, obj);
			lateCaps.RemoveObj(owner, obj);
			fixedCaps.RemoveObj(owner, obj);
			pauseCaps.RemoveObj(owner, obj);
		}
	}

	/// <summary>
	/// During a pass, adds go to the new* lists and removals overwrite entries with NullUpdater.
	/// After the pass, placeholders are compacted and new entries appended, so an object added
	/// mid-pass first runs on the next pass.
	/// </summary>
	public class UpdateLayer {
		#region State
		private bool inUpdate, inFixed, inLate, inPause;
		private bool updateChanged, fixedChanged, lateChanged, pauseChanged;
		#endregion

		#region Updatable storage
		private List<IUpdatable> updatables = new List<IUpdatable>();
		private List<IUpdatable> newUpdate = new List<IUpdatable>();
		
		private List<IFixedUpdatable> fixedUpdatables = new List<IFixedUpdatable>();
		private List<IFixedUpdatable> newFixed = new List<IFixedUpdatable>();
		
		private List<ILateUpdatable> lateUpdatables = new List<ILateUpdatable>();
		private List<ILateUpdatable> newLate = new List<ILateUpdatable>();
		
		private List<IPauseListener> pausables = new List<IPauseListener>();
		private List<IPauseListener> newPause = new List<IPauseListener>();
		#endregion

		#region Pausing
		private bool isPaused = false;
		private List<PauseTag> pauseTags = new List<PauseTag>();
		#endregion
		
		#region Hierarchy
		private UpdateLayer parent;
		private List<UpdateLayer> childLayers;
		#endregion

		public UpdateLayer(UpdateLayer parent) {
			this.parent = parent;
			if(null != parent) {
				parent.AddChild(this);
			}
		}

		private void AddChild(UpdateLayer layer) {
			if(null == childLayers) { childLayers = new List<UpdateLayer>(); }
			childLayers.Add(layer);
		}

		public PauseTag RequestPause() {
			PauseTag tag = new PauseTag(this);
			pauseTags.Add(tag);
			SetPause(true);
			return tag;
		}

		public void ReleaseTag(PauseTag tag) {
			pauseTags.Remove(tag);
			// Unpauses only when the last outstanding tag is gone.
			if(0 == pauseTags.Count) {
				SetPause(false);
			}
		}
		
		public bool IsPaused {
			// Reports ancestor pauses too. PauseChanged, however, fires only for this layer's own
			// flag.
			get { return isPaused || ((null != parent) && parent.IsPaused); }
		}

		public void AddUpdate(IUpdatable obj) {
			// No duplicate check. An object added twice runs twice per pass and needs two
			// removals.
			if(inUpdate) { newUpdate.Add(obj); } else { updatables.Add(obj); }
		}

		public void RemUpdate(IUpdatable obj) {
			if(inUpdate) {
				int index = updatables.IndexOf(obj);
				if(-1 != index) {
					// Overwriting instead of removing keeps indices stable for the running
					// descending loop.
					updatables[index] = NullUpdater;
					updateChanged = true;
				} else {
					// An object queued during this same pass is simply dropped from the queue.
					newUpdate.Remove(obj);
				}
			} else {
				updatables.Remove(obj);
			}
		}

		public void AddFixed(IFixedUpdatable obj) {
			if(inFixed) { newFixed.Add(obj); } else { fixedUpdatables.Add(obj); }
		}

		public void RemFixed(IFixedUpdatable obj) {
			if(inFixed) {
				int index = fixedUpdatables.IndexOf(obj);
				if(-1 != index) {
					fixedUpdatables[index] = NullUpdater;
					fixedChanged = true;
				} else {
					newFixed.Remove(obj);
				}
			} else {
				fixedUpdatables.Remove(obj);
			}
		}

		public void AddLate(ILateUpdatable obj) {
			if(inLate) { newLate.Add(obj); } else { lateUpdatables.Add(obj); }
		}

		public void RemLate(ILateUpdatable obj) {
			if(inLate) {
				int index = lateUpdatables.IndexOf(obj);
				if(-1 != index) {
					lateUpdatables[index] = NullUpdater;
					lateChanged = true;
				} else {
					newLate.Remove(obj);
				}
			} else {
				lateUpdatables.Remove(obj);
			}
		}

		public void AddPause(IPauseListener obj) {
			// A listener added during a notification loop missed that loop, so it is told the
			// current state at once.
			if(inPause) { newPause.Add(obj); obj.PauseChanged(isPaused); } else { pausables.Add(obj); }
		}

		public void RemPause(IPauseListener obj) {
			if(inPause) {
				int index = pausables.IndexOf(obj);
				if(-1 != index) {
					pausables[index] = NullUpdater;
					pauseChanged = true;
				} else {
					newPause.Remove(obj);
				}
			} else {
				pausables.Remove(obj);
			}
		}

		private void SetPause(bool pause) {
			// Repeated requests while already paused notify nobody.
			if(isPaused == pause) { return; }
			isPaused = pause;
			inPause = true;
			for(int i = pausables.Count-1; i >= 0; --i) {
				pausables[i].PauseChanged(pause);
			}
			inPause = false;
			
			if(pauseChanged) {
				pauseChanged = false;
				pausables.RemoveAll(o => o == NullUpdater);
			}
			
			if(newPause.Count > 0) {
				pausables.AddRange(newPause);
				newPause.Clear();
			}
			
			// Entering a pause outside a late pass runs one forced late update on this layer. Its
			// child layers run too unless they are paused themselves.
			if(pause && !inLate) {
				LateUpdate(true);
			}
		}

		public void Update() {
			if(isPaused) { return; }
				
			inUpdate = true;
			// Objects run last-added first.
			for(int i = updatables.Count-1; i >= 0; --i) {
				try {
					updatables[i].UpdateObject();
				} catch(System.Exception ex) {
					// A throwing object is logged and the loop goes on. Non-component objects are
					// logged with no context.
					Debug.LogException(ex, updatables[i] as Component);
				}
			}
			inUpdate = false;
			
			if(updateChanged) {
				updateChanged = false;
				updatables.RemoveAll(o => o == NullUpdater);
			}
			
			if(newUpdate.Count > 0) {
				updatables.AddRange(newUpdate);
				newUpdate.Clear();
			}

			// Children run after this layer's own objects and after its lists are settled.
			if(null != childLayers) {
				for(int i = childLayers.Count-1; i >= 0; --i) {
					childLayers[i].Update();
				}
			}
		}

		public void FixedUpdate() {
			if(isPaused) { return; }
				
			inFixed = true;
			for(int i = fixedUpdatables.Count-1; i >= 0; --i) {
				try {
					fixedUpdatables[i].FixedUpdateObject();
				} catch(System.Exception ex) {
					Debug.LogException(ex, fixedUpdatables[i] as Component);
				}
			}
			inFixed = false;
			
			if(fixedChanged) {
				fixedChanged = false;
				fixedUpdatables.RemoveAll(o => o == NullUpdater);
			}
			
			if(newFixed.Count > 0) {
				fixedUpdatables.AddRange(newFixed);
				newFixed.Clear();
			}

			if(null != childLayers) {
				for(int i = childLayers.Count-1; i >= 0; --i) {
					childLayers[i].FixedUpdate();
				}
			}
		}

		public void LateUpdate(bool force = false) {
			// force bypasses only this layer's own pause flag.
			if(isPaused && !force) { return; }
				
			inLate = true;
			for(int i = lateUpdatables.Count-1; i >= 0; --i) {
				try {
					lateUpdatables[i].LateUpdateObject();
				} catch(System.Exception ex) {
					Debug.LogException(ex, lateUpdatables[i] as Component);
				}
			}
			inLate = false;
			
			if(lateChanged) {
				lateChanged = false;
				lateUpdatables.RemoveAll(o => o == NullUpdater);
			}
			
			if(newLate.Count > 0) {
				lateUpdatables.AddRange(newLate);
				newLate.Clear();
			}

			if(null != childLayers) {
				for(int i = childLayers.Count-1; i >= 0; --i) {
					childLayers[i].LateUpdate(false);
				}
			}
		}
	}
}
