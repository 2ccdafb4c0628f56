/*
 * Base for components that join an entity's hit handling: on enable it gets or adds the
 * EntityHittable and registers itself, and _hitPrio sets its place in the order.
 */
using UnityEngine;

public abstract class EntityHitListener : EntityComponent, HittableObjectData.IHitListener {
  [SerializeField] private int _hitPrio;

  protected EntityHittable entityHittable;

  protected override void DoEnable(Entity owner) {
    entityHittable = owner.GetOrAddEntityComponent<EntityHittable>();
    entityHittable.RegisterListener(this);
  }

  public int Priority { get { return _hitPrio; } }
  public abstract bool HandleHit(ref HitData data, ref HitResult inResult);
}
