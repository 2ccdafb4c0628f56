/*
 * Every _interval seconds, queries colliders in a sphere or box around this object on the _layer
 * mask. Any colliders found are passed through AttackUtility as a hit carrying _damage, with
 * _owner as the source.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sees if anything comes near the object and damages it
/// </summary>
public class DamageTracer : UpdateBehaviour, IBaseUpdateable, IUpdatable
{
    public enum Mode
    {
        Box,
        Sphere,
    }

    [SerializeField] HitData.BaseDamage _damage;
    [SerializeField] Component _owner;

    float timer = 0.0f;

    [SerializeField] LayerMask _layer;
    [SerializeField] float _interval = 0.2f;
    [SerializeField] Mode _mode = Mode.Sphere;
    [SerializeField] float _size = 0.5f;

    void IUpdatable.UpdateObject()
    {
        timer -= Time.deltaTime;
        if(timer <= 0.0f)
        {
            // The timer starts at zero, so the first trace happens on the first update.
            timer = _interval;
            var pos = transform.position;
            TraceForDamage(pos, transform.forward, _damage, _layer, _mode, _size, _owner);
        }
    }

    /// <summary>
    /// Being static, this lets other code run the same overlap-and-damage check without a
    /// DamageTracer component.
    /// </summary>
    public static void TraceForDamage(Vector3 P, Vector3 forward, HitData.BaseDamage damage, int layer, Mode mode, float size, Component owner)
    {
        System.Collections.Generic.List<BC_Collider> list;
        if (mode == Mode.Sphere)
            list = PhysicsUtility.OverlapSphere(P, size, layer);
        else
            list = PhysicsUtility.OverlapBox(P, Vector3.one * size, layer);

        // An empty overlap result skips building the hit entirely.
        if(list.Count > 0)
        {
            var attacks = AttackUtility.ConvertInput(list, P, forward);
            var data = new HitData(P, forward, owner, damage);
            
            AttackUtility.HandleHits(attacks, owner, data, null);
        }
    }
}
