/*
 * Creates weapon visuals from a prefab, keeping one pooled instance per prefab and owner entity.
 * Each instance is attached to a named bone of its owner and can drive a pooled trail. Create
 * returns the cached instance for an owner; otherwise it instantiates, sets up and deactivates a
 * new one and stores it in a free or new slot. LateUpdate fetches the trail on the second
 * LateUpdate after activation and from then on moves it with this transform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Ittle 2/Graphics/Weapon graphics")]
public class WeaponGraphics : MonoBehaviour {
    [SerializeField]
    private BetterTrailRenderer _trail;
    [SerializeField]
    private BaseQuickEffect _hitEffect;
    /// <summary>
    /// A static cache keyed by prefab, whose lists pair each owner entity with its instance.
    /// Entries whose owner or instance has been destroyed are treated as free slots.
    /// </summary>
    private static Dictionary<WeaponGraphics, List<PoolLookup>> pooledObjects = new Dictionary<WeaponGraphics, List<PoolLookup>>();
    
    public static WeaponGraphics Create(WeaponGraphics prefab, Entity owner, string boneName) {
        List<PoolLookup> list;
        if (!WeaponGraphics.pooledObjects.TryGetValue(prefab, out list)) {
            list = new List<PoolLookup>();
            WeaponGraphics.pooledObjects.Add(prefab, list);
        }

        for (int i = 0; i < list.Count; i++) {
            PoolLookup poolLookup = list[i];
            // Unity's overloaded equality treats a destroyed instance as null, so a destroyed
            // instance is never returned.
            if (poolLookup.ent == owner && poolLookup.result != null) {
                return poolLookup.result;
            }
        }

        WeaponGraphics result = UnityEngine.Object.Instantiate<WeaponGraphics>(prefab);
        result.Setup(owner, boneName, prefab.transform);
        // New instances start inactive and are shown by a call to Activate.
        result.Deactivate();
        for (int j = 0; j < list.Count; j++) {
            PoolLookup poolLookup2 = list[j];
            // The first slot with a destroyed owner or instance is reused before the list grows.
            // PoolLookup is a class, so changing poolLookup2 edits the stored entry.
            if (list[j].ent == null || list[j].result == null) {
                poolLookup2.ent = owner;
                poolLookup2.result = result;
                return result;
            }
        }

        var item = new PoolLookup {
            ent = owner,
            result = result
        };
        list.Add(item);
        return result;
    }

    private void Setup(Entity owner, string boneName, Transform prefab) {
        // When the bone is not found, a warning is logged and the owner's root transform is used
        // instead.
        Transform transform = TransformUtility.Find(owner.RealTransform, boneName);
        if (transform == null) {
            Debug.LogWarning("couldn't find bone " + boneName + " in " + owner.name);
            transform = owner.RealTransform;
        }

        base.transform.parent = transform;
        // Copying the prefab's local offset, scale and rotation places the instance relative to
        // the bone as the prefab sat relative to its own parent.
        base.transform.localPosition = prefab.localPosition;
        base.transform.localScale = prefab.localScale;
        base.transform.localRotation = prefab.localRotation;
        if (this._trail != null) {
            TrailPool.Instance.PreloadPrefab(this._trail);
        }

        this.DoSetup(owner, transform, prefab);
    }
    protected virtual void DoSetup(Entity owner, Transform parent, Transform prefab) {
    }


    public void Activate() {
        base.gameObject.SetActive(true);
        // A value of 2 makes LateUpdate fetch the trail on its second run after activation.
        this.trailCountdown = 2;
        this.DoActivate();
    }


    protected virtual void DoActivate() {
    }


    public void Deactivate() {
        this.DoDeactivate();
        base.gameObject.SetActive(false);
        // Dropping the reference stops LateUpdate from moving that trail.
        this.trail = null;
    }


    protected virtual void DoDeactivate() {
    }


    public BaseQuickEffect HitEffect {
        get {
            return this._hitEffect;
        }
    }


    public virtual void UpdateGfx(float t) {
    }


    private void LateUpdate() {
        // The existing trail is moved before the countdown, so a trail fetched in this call starts
        // at the current pose.
        if (this.trail != null) {
            this.trail.SetTransform(base.transform.position, base.transform.rotation);
        }

        if (this.trailCountdown > 0) {
            this.trailCountdown--;
            if (this.trailCountdown == 0 && this._trail != null) {
                this.trail = TrailPool.Instance.GetTrail(this._trail, base.transform.position, base.transform.rotation);
            }
        }
    }


    private TrailRef trail;
    /// <summary>
    /// A value of -1 or 0 means no trail fetch is pending; a positive value counts the LateUpdates
    /// left before the fetch.
    /// </summary>
    private int trailCountdown = -1;
    private class PoolLookup {
        public Entity ent;
        public WeaponGraphics result;
    }
}
