/*
 * Lets an object be teleported. The object either moves its own transform or hands the move to an
 * overriding ITeleportable, and after any successful move it notifies registered listeners.
 * Listeners can also supply the direction reported by GetTeleportVector. The static helpers find
 * the component with GetComponent and return false or null when the object has none.
 */
using UnityEngine;
using System.Collections.Generic;

public class Teleportable : MonoBehaviour, ITeleportable
{
 public delegate bool OnTeleportFunc(Teleporting.Data data);

 [SerializeField]
 private BaseQuickEffect _inEffect;

 [SerializeField]
 private BaseQuickEffect _outEffect;

 private ITeleportable overrider;
 private List<IListener> listeners;

 public interface IListener
 {
  void Teleported(Teleporting.Data data);
  bool GetTeleportVector(ref Vector3 dir);
 }

 public static bool OverrideTeleportable(GameObject obj, ITeleportable t)
 {
  Teleportable td = obj.GetComponent<Teleportable>();
  if(td != null)
  {
   td.SetOverride(t);
   return true;
  }
  return false;
 }

 public static Teleportable AddTeleportableListener(GameObject obj, IListener l)
 {
  Teleportable td = obj.GetComponent<Teleportable>();
  if(td != null)
  {
   td.AddListener(l);
   return td;
  }
  return null;
 }

 public static void RemoveTeleportableListener(Teleportable teleportable, IListener l)
 {
  if(teleportable != null)
  {
   teleportable.RemoveListener(l);
  }
 }

 BaseQuickEffect ITeleportable.OverrideInEffect
 {
  get { return _inEffect; }
 }

 BaseQuickEffect ITeleportable.OverrideOutEffect
 {
  get { return _outEffect; }
 }

 bool ITeleportable.Teleport(Teleporting.Data data)
 {
  if(overrider != null)
  {
   // When an override is set, listeners are notified only if the override reports success, and
   // this transform is never moved.
   if(overrider.Teleport(data))
   {
    SendOnTeleport(data);
    return true;
   }
   return false;
  }

  // GetAdjustedTarget receives the current position, so the destination can depend on where the
  // object starts.
  transform.position = data.GetAdjustedTarget(transform.position);
  if(data.rotate)
  {
   transform.forward = data.targetDir;
  }
  SendOnTeleport(data);
  return true;
 }

 void ITeleportable.GetTeleportVector(out Vector3 dir, out Vector3 pos)
 {
  if(overrider != null)
   overrider.GetTeleportVector(out dir, out pos);
  else
  {
   // The first listener that returns true sets the direction, checking from the newest listener
   // and starting from Vector3.zero. If no listener answers, the direction falls back to
   // transform.forward.
   if(!GetListenerVector(out dir))
    dir = transform.forward;
   pos = transform.position;
  }
 }

 public void SetOverride(ITeleportable t)
 {
  overrider = t;
 }

 public void AddListener(IListener l)
 {
  // The list is created on first use. Duplicates are allowed, so a listener added twice is
  // notified twice, and List.Remove drops only one occurrence.
  if(listeners == null)
   listeners = new List<IListener>();
  listeners.Add(l);
 }

 public void RemoveListener(IListener l)
 {
  if(listeners != null)
   listeners.Remove(l);
 }

 private void OnDestroy()
 {
  overrider = null;
 }

 private void SendOnTeleport(Teleporting.Data data)
 {
  if(listeners != null)
  {
   // Walking backward means a listener that removes itself inside Teleported does not cause any
   // other listener to be skipped.
   for(int i = listeners.Count - 1; i >= 0; i--)
    listeners[i].Teleported(data);
  }
 }

 private bool GetListenerVector(out Vector3 dir)
 {
  dir = Vector3.zero;
  if(listeners != null)
  {
   for(int i = listeners.Count - 1; i >= 0; i--)
   {
    if(listeners[i].GetTeleportVector(ref dir))
     return true;
   }
  }
  return false;
 }
}
