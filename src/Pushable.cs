using UnityEngine;

/// <summary>
/// Forwards every push to its IPushable. Without one it can't be pushed, DoPush does nothing and
/// HitTarget is null.
/// </summary>
public class Pushable : MonoBehaviour {
  // A block slides along the ground under a normal push, so Slide names the same mode; a
  // projectile's push asks for a float (FloatAdjust) or a rigid one (RigidAdjust), the same modes.
  public enum PushMode { Normal, Float, Slide = Normal, FloatAdjust = Float, RigidAdjust = Normal }
  public struct PushData {
    public Vector3 dir;
    public float dist;
    public PushMode mode;
    public Component pusher;

    public PushData(Vector3 dir, float dist, PushMode mode, Component pusher) {
      this.dir = dir;
      this.dist = dist;
      this.mode = mode;
      this.pusher = pusher;
    }
  }

  private IPushable GetCaps { get; set; }

  public bool Disable { get; set; }
  public Component HitTarget {
    get {
      if(GetCaps != null) return GetCaps.PushTarget;
      return null;
    }
  }
  public void DoPush(PushData data) {
    if(GetCaps != null) GetCaps.HandlePush(data);
  }

  public bool CanBePushed(PushData data) {
    if(GetCaps != null) return GetCaps.CanBePushed(data);
    return false;
  }

  /// <summary>
  /// Capabilities can only be set here, so a Pushable added another way is never pushable.
  /// </summary>
  public static Pushable MakePushable(GameObject obj, IPushable capabilities) {
    var pushable = obj.AddComponent<Pushable>();
    pushable.GetCaps = capabilities;
    return pushable;
  }
}
