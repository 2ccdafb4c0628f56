/*
 * Reports broad-phase figures each physics step: it times the read of the shared space hash,
 * records collider and body counts, and counts the candidate pairs each dynamic body would meet in
 * the hash cells its move bounds cover. The results go into public fields for watching in the
 * Inspector. TestBody only counts candidates and runs no collision test.
 */
using System.Collections.Generic;
using UnityEngine;
using Debug = System.Diagnostics.Debug;
using Stopwatch = System.Diagnostics.Stopwatch;

public class BC_TestSpaceHash : MonoBehaviour {

  public int _spaceSize;
  public int _staticSize;
  public float _dynTime;
  public int _dynBodies;
  public int _dynCols;
  public float _averageTestPerBody;
  public int _totalTests;
  private BC_SpaceHash Hash { get {
    return BC_ColliderHolder.Instance.SpaceHash;
  }}
  /// <summary>
  /// Converts Stopwatch ticks to milliseconds; at 10,000,000 ticks per second one tick is 0.0001
  /// ms.
  /// </summary>
  private static readonly float ClockFreq = 1000f / Stopwatch.Frequency;

  /// <summary>
  /// Adds one for each static, each dynamic collider and each other body stored in one cell,
  /// skipping b0 itself; a null list counts as none, and a pair seen in several cells or from both
  /// bodies is counted each time.
  /// </summary>
  private static void TestBody(BC_Body b0, BC_SpaceHash space, BC_SpaceHash.HashKey key, ref int totals) {
    BC_SpaceHash.HashData spaceData = space.GetDataForKey(key);
    List<BC_ColliderHolder.StaticCol> statics = spaceData.GetStaticsWeak();
    if (statics != null) {
      for (int i = statics.Count - 1; i >= 0; --i) {
        ++totals;
      }
    }
    List<BC_Collider> dynClds = spaceData.GetDynColsWeak();
    if (dynClds != null) {
      for (int i = dynClds.Count - 1; i >= 0; --i) {
        ++totals;
      }
    }
    List<BC_Body> bodies = spaceData.GetBodiesWeak();
    if (bodies != null) {
      for (int i = bodies.Count - 1; i >= 0; --i) {
        if (bodies[i] != b0) {
          ++totals;
        }
      }
    }
  }

  private void FixedUpdate() {
    // Only the Hash getter is timed, so _dynTime covers fetching the hash and nothing after it.
    Stopwatch sw = Stopwatch.StartNew();
    BC_SpaceHash test = Hash;
    sw.Stop();
    BC_ColliderHolder holder = BC_ColliderHolder.Instance;
    _staticSize = holder.GetStaticColliders().Count + holder.GetStaticTriggers().Count;
    _dynBodies = holder.GetDynamicBodies().Count;
    _dynCols = holder.GetDynamicColliders().Count;
    _dynTime = sw.ElapsedTicks * ClockFreq;
    _spaceSize = test.GetMap().Count;
    List<BC_Body> dynamics = holder.GetDynamicBodies();
    int total = 0;
    for (int i = dynamics.Count-1; i >= 0; --i) {
      BC_Body b = dynamics[i];
      BC_SpaceHash.HashKey bmin, bmax;
      // The key bounds are inclusive, and equal keys mean the bounds sit in one cell, which is
      // counted without the loops.
      BC_SpaceHash.GetKeyBounds(b.MoveBounds, out bmin, out bmax);
      if (bmin == bmax) {
        TestBody(b, test, bmin, ref total);
        continue;
      }
      // Visits every cell from bmin to bmax inclusive; bmin (0,0,0) to bmax (1,0,1) gives four
      // cells.
      for (int y = bmin.y; y <= bmax.y; ++y) {
        for (int z = bmin.z; z <= bmax.z; ++z) {
          for (int x = bmin.x; x <= bmax.x; ++x) {
            TestBody(b, test, new BC_SpaceHash.HashKey(x,y,z), ref total);
          }
        }
      }
    }
    // With no dynamic bodies this is a float 0/0, which gives NaN instead of throwing.
    _averageTestPerBody = (float)total / (float)dynamics.Count;
    _totalTests = total;
  }
}
