/*
 * Installs itself as the debug hook of the assigned BC_World in Start and, as the world reports
 * hash and collide times, keeps the latest, worst and running average of each in public fields for
 * the Inspector. UpdateCurve plots the timings held in timeQueue as an AnimationCurve scaled by
 * the worst collide time.
 */
using System.Collections.Generic;
using UnityEngine;

public class BC_TestWorld : MonoBehaviour, BC_World.IDebugHook {
  [SerializeField]
  private BC_World _world;
  [SerializeField]
  private AnimationCurve _timeCurve;
  [SerializeField]
  private int _values = 20;
  public float _hashTime = 0;
  public float _collideTime = 0;
  public float _worstHash = 0;
  public float _worstCollide = 0;
  public float _avgHash = 0;
  public float _avgCollide = 0;
  private float totHash = 0;
  private float totColl = 0;
  private int hashFrameCnt = 0;
  private int collFrameCnt = 0;
  private Queue<float> timeQueue = new Queue<float>();

  /// <summary>
  /// Each report updates the running average from a total and a count, so reports of 2 and 4 give 6
  /// / 2 = 3; the worst value only grows and is never reset.
  /// </summary>
  float BC_World.IDebugHook.HashTime { set {
    _hashTime = value;
    _worstHash = Mathf.Max(_worstHash, value);
    totHash += value;
    hashFrameCnt += 1;
    _avgHash = totHash/hashFrameCnt;
  }}
  float BC_World.IDebugHook.CollideTime { set {
    _collideTime = value;
    _worstCollide = Mathf.Max(_worstCollide, value);
    totColl += value;
    collFrameCnt += 1;
    _avgCollide = totColl/collFrameCnt;
  }}

  private void Start() {
    if (_world != null) {
      _world.DebugHook = this;
    }
  }

  private void UpdateCurve() {
    // Keys are removed from last to first so the indices still to be removed stay valid.
    for (int i = _timeCurve.length -1; i >= 0; i--) {
      _timeCurve.RemoveKey(i);
    }
    // Keys are spaced 1 / _values apart, at 0, 0.05, 0.1 and so on for 20, and each value is
    // divided by the worst collide time, so that time plots as 1.
    float timeInc = 1f / _values;
    float invOneOne = 1f / _worstCollide;
    float time = 0;
    foreach (float t in timeQueue) {
      _timeCurve.AddKey(new Keyframe(time, t*invOneOne));
      time += timeInc;
    }
  }
}
