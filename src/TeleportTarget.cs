/*
 * Finds teleport destinations and works out where an arriving object lands. Each enabled target
 * adds itself to a shared static list that GetByName searches by tag. The landing point is the
 * offset taken through this transform, or with _rotateOffsetToDir, laid along the incoming
 * direction at the offset's length. With _traceEndpoint set, any overlap on _traceLayer at that
 * point plus _traceOffset makes the target invalid.
 */
using UnityEngine;
using System.Collections.Generic;

public class TeleportTarget : MonoBehaviour
{
 [SerializeField]
 private bool _rotate;

 [SerializeField]
 private bool _rotateOffsetToDir;
	
 [SerializeField]
 private string _nameTag;

 [SerializeField]
 private bool _traceEndpoint;
 [SerializeField]
 private Vector3 _offset = Vector3.forward;
 [SerializeField]
 private bool _allowBackward = true;
 [SerializeField]
 private LayerMask _traceLayer;
 [SerializeField]
 private Vector3 _traceOffset = Vector3.zero;

 private static List<TeleportTarget> allTargets = new List<TeleportTarget>();
 private void OnEnable()
 {
  allTargets.Add(this);
 }

 private void OnDisable()
 {
  allTargets.Remove(this);
 }

 public bool IsValid()
 {
  // This overload has no incoming direction, so it only traces when the offset is fixed. A
  // direction-based target skips the trace here.
  if(_traceEndpoint && !_rotateOffsetToDir)
  {
   Vector3 pos = transform.TransformPoint(_offset) + _traceOffset;
   BC_OverlapHit t;
   if(BC_Tracing.Instance.OverlapPoint(pos, out t, _traceLayer, false))
   {
    return false;
   }
  }
  return gameObject.activeInHierarchy;
 }

 public bool IsValid(Vector3 inDir)
 {
  if(_traceEndpoint)
  {
   Vector3 trg;
   if(_rotateOffsetToDir)
   {
    // Example: with _offset (0,0,2) and inDir (1,0,0), the point checked is position +
    // _traceOffset + (2,0,0). This treats inDir as a unit vector.
    trg = transform.position + _traceOffset + inDir * _offset.magnitude;
   }
   else
   {
    trg = transform.TransformPoint(_offset) + _traceOffset;
   }

   BC_OverlapHit t;
   if(BC_Tracing.Instance.OverlapPoint(trg, out t, _traceLayer, false))
   {
    return false;
   }
  }
  return gameObject.activeInHierarchy;
 }

 public Teleporting.Data GetData(Vector3 inDir)
 {
  Vector3 pos;
  if(_rotateOffsetToDir)
  {
   // GetData uses the same formulas as IsValid but leaves out _traceOffset, which only shifts the
   // overlap check.
   pos = transform.position + inDir * _offset.magnitude;
  }
  else
  {
   pos = transform.TransformPoint(_offset);
  }
  return new Teleporting.Data(pos, transform.forward, _rotate);
 }

 public bool AllowBackward { get { return _allowBackward; } }

 public static TeleportTarget GetByName(string name, GameObject except = null)
 {
  // Searches from the most recently enabled target backward. It returns the first active target
  // with the tag that is not on `except`, or null when none qualifies.
  for(int i = allTargets.Count - 1; i >= 0; i--)
  {
   var t = allTargets[i];
   if(t._nameTag == name && t.gameObject != except && t.gameObject.activeInHierarchy)
    return t;
  }
  return null;
 }
}
