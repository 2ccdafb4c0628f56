/*
 * Component that routes hits to callbacks supplied by MakeHittable. HitTarget calls the target
 * delegate and DoHit calls the handler, giving null or an Ignored result when a callback is
 * absent. Disable is not read in this class.
 */
using UnityEngine;

public class Hittable : MonoBehaviour {
  public delegate Component GetHitTargetFunc();
  public delegate HitResult HandleHitFunc(HitData data);

  private GetHitTargetFunc GetHitTarget { get; set; }
  private HandleHitFunc HandleHit { get; set; }

  public bool Disable { get; set; }
  public Component HitTarget {
    get {
      if(GetHitTarget != null) return GetHitTarget();
      return null;
    }
  }
  public HitResult DoHit(HitData data) {
    if(HandleHit != null) return HandleHit(data);
    return new HitResult(HitResult.ResultMode.Ignored);
  }

  public static Hittable MakeHittable(GameObject obj, GetHitTargetFunc getHitTarget, HandleHitFunc handleHit) {
    var hittable = obj.AddComponent<Hittable>();
    hittable.GetHitTarget = getHitTarget;
    hittable.HandleHit = handleHit;
    return hittable;
  }
}
