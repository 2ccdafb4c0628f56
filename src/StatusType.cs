/*
 * Asset describing a kind of status. Apply creates a Status for an entity from the referenced
 * StatusObject. Overrides and Cancels check another status's type against the two configured
 * lists, comparing by reference.
 */
using UnityEngine;

[PersistentScriptableObject]
public class StatusType : ScriptableObject
{
 [SerializeField]
 private StatusObject _data;

 [SerializeField]
 private StatusType[] _overrides;

 [SerializeField]
 private StatusType[] _cancels;

 public Status Apply(Entity toEnt)
 {
  return new Status(toEnt, _data, this);
 }

 private static bool IsInList(StatusType t, StatusType[] list)
 {
  for(int i = list.Length - 1; i >= 0; i--)
  {
   if(list[i] == t)
    return true;
  }
  return false;
 }

 public bool Overrides(Status status)
 {
  return IsInList(status.Type, _overrides);
 }

 public bool Cancels(Status status)
 {
  return IsInList(status.Type, _cancels);
 }
}
