/*
 * Pools trail renderers per source renderer, so callers can request a trail at a position and keep
 * it alive by moving it. Each TrailRef counts down from its trail's time and restarts the count
 * whenever SetTransform is called. The pool's per-update pass resets and hides expired refs and
 * moves them to an inactive list. GetTrail reuses an inactive trail when one exists and otherwise
 * instantiates a copy parented under the pool. Renderers placed as children of the pool are
 * registered in Awake and pooled themselves.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrailRef {
    public TrailRef(BetterTrailRenderer obj) {
        this.obj = obj;
        // The countdown starts at the trail's time, so a new trail stays active for that long
        // without further moves.
        countDown = obj.time;
    }

    public void SetTransform(Vector3 pos, Quaternion rot) {
        if (obj != null) {
            obj.SetPoint(pos, rot);
            countDown = obj.time;
        }
    }

    /// <summary>
    /// Returns false once the countdown is negative; e.g. time 0.5 with steps of 0.2 gives 0.3,
    /// 0.1, then -0.1 and false.
    /// </summary>
    public bool Update(float dt) {
        countDown -= dt;

        return countDown >= 0;
    }

    public bool IsActive { get { return countDown >= 0; } }

    public void Deactivate() {
        if (obj != null) {
            obj.Reset();
            obj.gameObject.SetActive(false);
        }
    }

    public void Activate() {
        if (obj != null) {
            obj.gameObject.SetActive(true);
        }
    }

    private BetterTrailRenderer obj;
    private float countDown;
}

public class TrailPool : UpdateBehaviour, IUpdatable {
    private static TrailPool instance = null;

    private List<PrefabedPool> allPools = new List<PrefabedPool>();
    /// <summary>
    /// Keyed by the renderer a pool was registered for; allPools holds the same pools in
    /// registration order for updating.
    /// </summary>
    private Dictionary<BetterTrailRenderer, PrefabedPool> poolLookup = new Dictionary<BetterTrailRenderer, PrefabedPool>();

    void IUpdatable.UpdateObject() {
        for (int i = allPools.Count - 1; i >= 0; i--) {
            allPools[i].Update();
        }
    }

    void Awake() {
        //add prefabs
        var prefabs = GetComponentsInChildren<BetterTrailRenderer>();

        for (int i = 0; i < prefabs.Length; i++) {
            // isPrefab false makes each child renderer the first inactive entry of its own pool,
            // not only a template.
            RegisterPool(prefabs[i], false);
        }
    }

    private PrefabedPool RegisterPool(BetterTrailRenderer prefab, bool isPrefab) {
        PrefabedPool temp;

        // A renderer that is already registered returns its existing pool, so repeated calls share
        // one pool.
        if (poolLookup.TryGetValue(prefab, out temp)) {
            return temp;
        }

        PrefabedPool pp = new PrefabedPool(transform, prefab, isPrefab);

        allPools.Add(pp);
        poolLookup.Add(prefab, pp);

        return pp;
    }

    public void PreloadPrefab(BetterTrailRenderer prefab) {
        var pool = RegisterPool(prefab, true);
        pool.Preload();
    }

    public TrailRef GetTrail(BetterTrailRenderer prefab, Vector3 pos, Quaternion rot) {
        PrefabedPool pp;

        poolLookup.TryGetValue(prefab, out pp);

        if (pp == null) {
            pp = RegisterPool(prefab, true);
        }

        return pp.GetTrail(pos, rot);
    }

    public static TrailPool Instance {
        get {
            // Uses a TrailPool already in the scene when there is one, else creates a GameObject
            // for it, and caches the result.
            if (instance == null) {
                instance = FindObjectOfType<TrailPool>();

                if (instance == null) {
                    GameObject go = new GameObject("TrailPool");

                    instance = go.AddComponent<TrailPool>();
                }
            }

            return instance;
        }
    }

    private class PrefabedPool {
        private Transform transform;
        private BetterTrailRenderer baseObj;

        private List<TrailRef> activeRefs = new List<TrailRef>();
        private List<TrailRef> inactiveRefs = new List<TrailRef>();

        public PrefabedPool(Transform transform, BetterTrailRenderer prefab, bool isPrefab) {
            this.transform = transform;
            baseObj = prefab;

            if (!isPrefab) {
                TrailRef tref = new TrailRef(baseObj);

                tref.Deactivate();

                inactiveRefs.Add(tref);
            }
        }

        private BetterTrailRenderer MakeNewTrail(Vector3 pos, Quaternion rot) {
            BetterTrailRenderer inst = GameObject.Instantiate(baseObj);
            inst.gameObject.SetActive(true);
            // The copy is parented at the pool's origin before SetPoint receives the requested
            // position and rotation.
            inst.transform.parent = transform;
            inst.transform.localPosition = Vector3.zero;
            inst.transform.localRotation = Quaternion.identity;
            inst.SetPoint(pos, rot);

            return inst;
        }

        public BetterTrailRenderer BaseObject { get { return baseObj; } }

        public TrailRef GetTrail(Vector3 pos, Quaternion rot) {
            // Takes the last inactive entry; SetTransform restarts its countdown, so it counts as
            // active again.
            if (inactiveRefs.Count > 0) {
                TrailRef tref = inactiveRefs[inactiveRefs.Count - 1];

                inactiveRefs.RemoveAt(inactiveRefs.Count - 1);

                tref.Activate();
                tref.SetTransform(pos, rot);

                activeRefs.Add(tref);

                return tref;
            } else {
                BetterTrailRenderer trail = MakeNewTrail(pos, rot);

                TrailRef tref = new TrailRef(trail);

                activeRefs.Add(tref);

                return tref;
            }
        }

        public void Preload() {
            // Creates one hidden instance, and only for a pool that has none yet.
            if (inactiveRefs.Count == 0 && activeRefs.Count == 0) {
                BetterTrailRenderer trail = MakeNewTrail(Vector3.zero, Quaternion.identity);

                TrailRef tref = new TrailRef(trail);

                tref.Deactivate();

                inactiveRefs.Add(tref);
            }
        }

        public void Update() {
            List<TrailRef> moveInactive = null;

            for (int i = activeRefs.Count - 1; i >= 0; i--) {
                TrailRef tref = activeRefs[i];

                // Expired refs are collected first and moved afterwards, each one reset and hidden
                // by Deactivate.
                if (!tref.Update(Time.deltaTime)) {
                    //inactive
                    if (moveInactive == null) {
                        moveInactive = new List<TrailRef>();
                    }

                    moveInactive.Add(tref);
                }
            }

            if (moveInactive != null) {
                for (int i = moveInactive.Count - 1; i >= 0; i--) {
                    TrailRef r = moveInactive[i];
                    r.Deactivate();

                    //move to inactive
                    activeRefs.Remove(r);
                    inactiveRefs.Add(r);
                }
            }
        }
    }
}
