/*
 * Outcome of applying a hit: how it was handled, whether the target died, knockback, and the hit
 * itself, plus an int dictionary created on the first SetDataKey.
 */
using System.Collections.Generic;

public struct HitResult {
  public enum ResultMode { Ignored, Normal, Hard, Soft }

  public ResultMode result;
  public HitData hitData;
  public float knockback;
  public bool died;
  public Dictionary<string, int> data;

  public HitResult(ResultMode result, bool died = false, HitData hitData = new HitData()) {
    this.result = result;
    this.died = died;
    knockback = 0f;
    this.hitData = hitData;
    data = null;
  }

  public void SetDataKey(string key, int value) {
    if(data == null) data = new Dictionary<string, int>();
    data[key] = value;
  }
  public bool HasData { get { return data != null && data.Count > 0; } }
  public bool HasDataKey(string key) {
    return data != null ? data.ContainsKey(key) : false;
  }
  public int GetKey(string key) {
    // Returns 0 when no data was ever set, but once data exists the Dictionary indexer throws
    // KeyNotFoundException for a missing key.
    return data != null ? data[key] : 0;
  }
}
