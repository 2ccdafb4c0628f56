/*
 * Damages any Hittable whose collider enters this trigger. While _interval is positive, it also
 * keeps a per-collider timer and repeats the damage every _interval seconds while the collider
 * stays inside. Exit events drop the collider's timers. Trigger events arrive through BC_Collider
 * registration made in OnEnable and undone in OnDisable.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Simple script that damages entities it comes in contact with
/// </summary>
public class DamageArea : MonoBehaviour, IBC_CollisionEventListener, IBC_TriggerEnterListener, IBC_TriggerStayListener, IBC_TriggerExitListener
{
    struct ColData
    {
        public BC_Collider collider;
        public Hittable hittable;
        public float timer;

        public ColData(BC_Collider col, Hittable hittable, float time)
        {
            this.collider = col;
            this.hittable = hittable;
            this.timer = time;
        }
    }

    [SerializeField] HitData.BaseDamage _damage;
    [SerializeField] float _interval;

    BC_Collider betterCollider;

    List<ColData> cols = new List<ColData>();

    void IBC_TriggerEnterListener.OnTriggerEnter(BC_TriggerData data)
    {
        var hittable = data.collider.GetComponent<Hittable>();

        if(hittable != null)
        {
            DoDamage(hittable, data.collider);

            // With a zero or negative interval, only the entry hit is dealt.
            if (_interval > 0)
            {
                // A collider entering again without an exit gets another entry with its own timer.
                // Exit removes every entry for that collider.
                cols.Add(new ColData(data.collider, hittable, _interval));
            }
        }
    }

    void IBC_TriggerStayListener.OnTriggerStay(BC_TriggerData data)
    {
        var col = data.collider;

        for (int i = cols.Count - 1; i >= 0; i--)
        {
            var cd = cols[i];

            if (cd.collider == col)
            {
                // Example: with _interval 0.5 and a frame time of 0.2, the timer goes 0.3, 0.1,
                // -0.1, so damage lands on the third stay and the timer resets to 0.5.
                cd.timer -= Time.deltaTime;

                if(cd.timer <= 0)
                {
                    cd.timer = _interval;
                    DoDamage(cd.hittable, cd.collider);
                }

                // ColData is a struct, so the changed copy must be written back, or the timer
                // would never advance.
                cols[i] = cd;
            }
        }
    }

    void IBC_TriggerExitListener.OnTriggerExit(BC_TriggerData data)
    {
        for(int i = cols.Count - 1; i >= 0; i--)
        {
            if(cols[i].collider == data.collider)
            {
                cols.RemoveAt(i);
            }
        }
    }

    void OnEnable()
    {
        betterCollider = PhysicsUtility.RegisterColliderEvents(gameObject, this);
    }
    
    void OnDisable()
    {
        PhysicsUtility.UnregisterColliderEvents(betterCollider, this);
    }

    void DoDamage(Hittable hittable, BC_Collider collider)
    {
        var myPos = transform.position;
        var dir = collider.transform.position - myPos;
        // The hit point is the spot on the other collider's shape closest to this area's position,
        // and the direction points from the area toward that collider.
        var hit = new HitData(collider.Shape.GetClosestPoint(myPos), dir.normalized, this, _damage);

        hittable.DoHit(hit);
    }
}
