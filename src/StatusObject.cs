/*
 * Runs a status's behaviour by passing each lifecycle call on to every StatusComponent under this
 * object, inactive children included. ActivateObject makes one state object per component, stores
 * that array on the Status, and then activates the components. Every later call reads the array
 * back and gives each component the slot at its own index. The component list must therefore keep
 * the same order from activation onward. Calls run from the last component to the first.
 */
using UnityEngine;
using System.Collections.Generic;


[AddComponentMenu("Ittle 2/Status/Status object")]
public class StatusObject : MonoBehaviour
{
 private List<StatusComponent> allComps;
 private bool inited;

 private void Init()
 {
  // Passing true makes GetComponentsInChildren include inactive children, so components on
  // disabled child objects still take part.
  allComps = new List<StatusComponent>(GetComponentsInChildren<StatusComponent>(true));
  for(int i = allComps.Count - 1; i >= 0; i--)
   allComps[i].Enable(this);
  inited = true;
 }

 private void Awake()
 {
  if(!inited)
   Init();
 }

 public void ActivateObject(Status data)
 {
  // Activation also runs Init when the list is empty, so a component added after Awake can still
  // be collected. The other calls assume allComps was already filled by Awake or ActivateObject.
  if(!inited || allComps == null || allComps.Count == 0)
   Init();

  object[] stateData = new object[allComps.Count];
  for(int i = allComps.Count - 1; i >= 0; i--)
   stateData[i] = allComps[i].MakeData();
  // The array is stored on the Status before any Activate runs. Deactivate, update, refresh and
  // save calls can then fetch the same per-component objects later.
  data.SetStateData(stateData);
  for(int i = allComps.Count - 1; i >= 0; i--)
   allComps[i].Activate(data, stateData[i]);
 }

 public void DeactivateObject(Status data, bool cancel)
 {
  object[] stateData = data.GetStateData();
  for(int i = allComps.Count - 1; i >= 0; i--)
   allComps[i].Deactivate(data, cancel, stateData[i]);
 }

 public bool UpdateObject(Status data, float dt)
 {
  object[] stateData = data.GetStateData();
  for(int i = allComps.Count - 1; i >= 0; i--)
  {
   // Returns true as soon as any component reports true, and the remaining lower-index components
   // are skipped for that frame.
   if(allComps[i].UpdateState(data, dt, stateData[i]))
    return true;
  }
  return false;
 }

 public void RefreshGfx(Status data)
 {
  object[] stateData = data.GetStateData();
  for(int i = allComps.Count - 1; i >= 0; i--)
   allComps[i].RefreshGfx(data, stateData[i]);
 }

 public void SaveState(IDataSaver saver, Status data)
 {
  object[] stateData = data.GetStateData();
  for(int i = allComps.Count - 1; i >= 0; i--)
   allComps[i].SaveState(saver, data, stateData[i]);
 }

 public void ReadState(IDataSaver saver, Status data)
 {
  object[] stateData = data.GetStateData();
  for(int i = allComps.Count - 1; i >= 0; i--)
   allComps[i].ReadState(saver, data, stateData[i]);
 }
}
