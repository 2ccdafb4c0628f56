/*
 * Routes hits on an entity's Hittable through a priority-ordered list of listeners that all edit
 * one HitResult, and keeps a disabled state made of a main flag plus any number of held disable
 * tags. EntityHittable creates the Hittable on enable, hands it to its HittableObjectData, and
 * sends every hit it receives to the owner's local events as damage. The Hittable stays disabled
 * while the main flag is set or at least one tag is held.
 */
using System.Collections.Generic;
using UnityEngine;

public class HittableObjectData {
  public interface IHitListener {
    int Priority { get; }
    bool HandleHit(ref HitData data, ref HitResult inResult);
  }

  /// <summary>
  /// A handle from PushDisableTag; Free releases it once, and after Free or ClearOwner further
  /// calls do nothing.
  /// </summary>
  public class DisableTag {
    private HittableObjectData owner;
    
    public DisableTag(HittableObjectData o) { owner = o; }
    public void ClearOwner() { owner = null; }
    public void Free() {
      if (owner != null) owner.FreeDisableTag(this);
      owner = null;
    }
  }
  
  private Hittable hittable;
  private List<IHitListener> listeners = new List<IHitListener>();
  private List<DisableTag> disableTags = new List<DisableTag>();
  private bool listChanged;
  private bool mainDisable;


  private void FreeDisableTag(DisableTag tag) {
    disableTags.Remove(tag);
    // When the last tag is released, the Hittable falls back to the main flag.
    if (disableTags.Count == 0) hittable.Disable = mainDisable;
  }
  
  private void FreeAllTags() {
    // Tags are detached rather than freed, so later Free calls on them do nothing.
    for (int i = disableTags.Count - 1; i >= 0; --i) disableTags[i].ClearOwner();
    disableTags.Clear();
  }

  public void SetHittable(Hittable hittable) { this.hittable = hittable; }

  /// <summary>
  /// Tags are dropped first, so setting Disable to false reaches the Hittable at once.
  /// </summary>
  public void Reset() { FreeAllTags(); Disable = false; }

  public DisableTag PushDisableTag() {
    DisableTag result = new DisableTag(this);
    disableTags.Add(result);
    hittable.Disable = true;
    return result;
  }
  
  public bool Disable {
    get { return mainDisable || disableTags.Count > 0; }
    set {
      mainDisable = value;
      // While tags are held the main flag is only stored, and it takes effect when the last tag is
      // freed.
      if (disableTags.Count == 0) hittable.Disable = value;
    }
  }
  
  /// <summary>
  /// Keeps ascending priority, inserting before the first strictly greater one, so equal priorities
  /// keep registration order. Example: [1, 3] plus a new 3 gives [1, 3, new 3]. A listener that is
  /// already registered is ignored.
  /// </summary>
  public void RegisterListener(IHitListener listener) {
    if (listeners.Contains(listener)) return;
    listChanged = true;
    int prio = listener.Priority;
    
    for (int i = 0; i < listeners.Count; ++i) {
      if (listeners[i].Priority > prio) {
        listeners.Insert(i, listener);
        return;
      }
    }
    listeners.Add(listener);
  }
  
  public void UnregisterListener(IHitListener listener) {
    if (listeners.Remove(listener)) listChanged = true;
  }
  
  /// <summary>
  /// Starts from an Ignored result and visits listeners from the last index down, so higher
  /// priority runs first; a listener returning false ends the walk. When disabled, the Ignored
  /// result is returned with hitData set.
  /// </summary>
  public HitResult HandleHit(ref HitData data) {
    HitResult result = new HitResult(HitResult.ResultMode.Ignored, false, default(HitData));
    
    if (!Disable) {
      // manual iteration to avoid issues changing during iteration
      for (int i = listeners.Count - 1; i >= 0; --i) {
        listChanged = false;
        // The next listener is saved before the call, so the walk can find its place again if the
        // call changes the list.
        IHitListener next = i > 0 ? listeners[i - 1] : null;
        if (!listeners[i].HandleHit(ref data, ref result)) break;
        
        if (listChanged && next != null) {
          // list changed, readjust to go to the thing previously above this one
          int newIndex = listeners.IndexOf(next);
          // i is set one above next so the loop's decrement lands on it. Example: [A, B, C], where
          // handling C inserts D after A, gives [A, D, B, C]; B is at 2, i becomes 3, and the walk
          // goes on with B.
          if (newIndex != -1) i = newIndex + 1;
          else i = Mathf.Min(i, listeners.Count);
        }
      }
    }
    
    result.hitData = data;
    return result;
  }
}

[AddComponentMenu("Ittle 2/Entity/Hittable")]
public class EntityHittable : EntityComponent {
  private Hittable hittable;
  private HittableObjectData objectData = new HittableObjectData();
  
  
  protected override void DoEnable(Entity owner) {
    hittable = Hittable.MakeHittable(owner.gameObject, GetHitTarget, HandleHit);
    objectData.SetHittable(hittable);
  }
  
  /// <summary>
  /// The disable state is cleared each time the entity activates.
  /// </summary>
  protected override void DoActivate() { objectData.Reset(); }

  public HittableObjectData.DisableTag PushDisableTag() { return objectData.PushDisableTag(); }

  public bool Disable {
    get { return objectData.Disable; }
    set { objectData.Disable = value; }
  }
  
  private Component GetHitTarget() { return owner; }
  
  private HitResult HandleHit(HitData data) {
    HitResult result = objectData.HandleHit(ref data);
    // The damage event is sent for every hit this receives, whatever the listeners decided.
    if (owner != null) owner.LocalEvents.SendDamaged(owner, data);
    return result;
  }
  
  public void RegisterListener(HittableObjectData.IHitListener listener) {
    objectData.RegisterListener(listener);
  }
  
  public void UnregisterListener(HittableObjectData.IHitListener listener) {
    objectData.UnregisterListener(listener);
  }
}
