/*
 * Divides space into 4-unit cubic cells and records, per cell, which static colliders, static
 * triggers, dynamic colliders, dynamic triggers and bodies overlap it. Insertion turns an object's
 * bounds into min and max cell keys and adds the object to every cell in that inclusive box.
 * GetDataForKey creates cells on demand and appends each new one to allHashes. Static entries live
 * in hash sets and are copied into cached lists only after a dirty flag marks them changed.
 * Dynamic entries are plain lists that SetDynamics, SetBodies or ClearDynamics empty across
 * allHashes before objects are re-added, so each update reinserts everything rather than moving
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class BC_SpaceHash {

    /// <summary>
    /// Integer cell coordinates with component-wise equality; the typed Equals lets the dictionary
    /// compare keys without boxing.
    /// </summary>
    public struct HashKey : System.IEquatable<HashKey> {

        // Members
        public int x, y, z;

        // Constructor
        public HashKey(Vector3 P) {
            // Each cell spans 4 units, so scaling by 0.25 and flooring gives the index; flooring
            // keeps negatives right, e.g. x = -1 gives floor(-0.25) = -1, not 0.
            x = Mathf.FloorToInt(P.x * 0.25f);
            // The y axis is shifted down by 2, so cell y = 0 covers world y from 2 up to 6; e.g. y
            // = 7 gives floor(5 * 0.25) = 1.
            y = Mathf.FloorToInt((P.y - 2f) * 0.25f);
            z = Mathf.FloorToInt(P.z * 0.25f);
        }

        public HashKey(int x, int y, int z) {
            this.x = x; this.y = y; this.z = z;
        }

        // Comparisons
        public override bool Equals(object obj) {
            HashKey C = (HashKey)obj;
            return x == C.x && y == C.y && z == C.z;
        }

        public override int GetHashCode() {
            // Distinct keys can share a hash, e.g. (1,0,0) and (0,547,0) both give 547, and Equals
            // tells them apart; overflow wraps in C#'s default unchecked context.
            return x * 547 + z*131071 + y;
        }


        public bool Equals(HashKey other) {
            return x == other.x && y == other.y && z == other.z;
        }


        // Properties
        public Bounds Bounds {
            // Rebuilds the cell's world box from its indices: x cell 1 spans 4 to 8 with centre 6,
            // while y cell 1 spans 6 to 10 with centre 8 because of the offset of 2.
            get {
                return new Bounds(new Vector3(x*4f+2f, y*4f+4f, z*4f+2f),
                                   new Vector3(4f, 4f, 4f));
            }
        }

        // Operators
        public static bool operator==(HashKey a, HashKey b) {
            return a.x == b.x && a.y == b.y && a.z  == b.z;
        }

        public static bool operator!=(HashKey a, HashKey b) {
            return a.x != b.x || a.y != b.y || a.z != b.z;
        }
    }

    /// <summary>
    /// Contents of one cell. Each collection starts null and is created on the first add or
    /// non-Weak getter call, so a Weak getter returns null for a cell that never held that kind of
    /// object.
    /// </summary>
    public class HashData {

        /// <summary>
        /// The sets hold static membership without duplicates under StaticColComparer; the matching
        /// lists below are snapshots rebuilt from them.
        /// </summary>
        private HashSet<BC_ColliderHolder.StaticCol> staticColSet;
        private HashSet<BC_ColliderHolder.StaticCol> staticTriggerSet;
        private List<BC_ColliderHolder.StaticCol> staticCols;
        private List<BC_ColliderHolder.StaticCol> staticTriggers;
        private List<BC_Collider> dynCols, dynTrigs;
        private List<BC_Body> bodies;
        /// <summary>
        /// Set whenever a set changes and cleared when its list is rebuilt, so GetStatics and
        /// GetTriggers copy only after a change.
        /// </summary>
        private bool staticColsChanged, staticTrigsChanged;
        private BC_SpaceHash owner;

        public HashData(BC_SpaceHash owner) {
            this.owner = owner;
        }

        // Add a static collider
        public void AddStaticCollider(BC_ColliderHolder.StaticCol col) {
            if (staticColSet == null) {
                staticColSet = new HashSet<BC_ColliderHolder.StaticCol>(BC_ColliderHolder.StaticColComparer.Instance);
            }
            // Adding a col already present under the comparer leaves the set unchanged but still
            // marks the list stale.
            staticColSet.Add(col);
            staticColsChanged = true;
            owner.RegisterChange(this);
        }

        public void RemoveStaticCollider(BC_ColliderHolder.StaticCol col) {
            // On a cell that never held statics, removal does nothing and leaves the cached list
            // as it is.
            if (staticColSet != null) {
                staticColSet.Remove(col);
                staticColsChanged = true;
                owner.RegisterChange(this);
            }
        }

        public void AddStaticTrigger(BC_ColliderHolder.StaticCol col) {
            if (staticTriggerSet == null) {
                staticTriggerSet = new HashSet<BC_ColliderHolder.StaticCol>(BC_ColliderHolder.StaticColComparer.Instance);
            }
            staticTriggerSet.Add(col);
            staticTrigsChanged = true;
            owner.RegisterChange(this);
        }

        public void RemoveStaticTrigger(BC_ColliderHolder.StaticCol col) {
            if (staticTriggerSet != null) {
                staticTriggerSet.Remove(col);
                staticTrigsChanged = true;
                owner.RegisterChange(this);
            }
        }



        /// <summary>
        /// Returns the same list instance on every call; after a change its contents are replaced
        /// in place, so a caller keeping the list sees the new contents.
        /// </summary>
        public List<BC_ColliderHolder.StaticCol> GetStatics() {
            if (staticCols == null)
                staticCols = new List<BC_ColliderHolder.StaticCol>();
            if (staticColsChanged) {
                staticColsChanged = false;
                staticCols.Clear();
                if (staticColSet != null && staticColSet.Count > 0) {
                    // List order follows the hash set's enumeration, not insertion order.
                    staticCols.AddRange(staticColSet);
                }
            }
            return staticCols;
        }


        /// <summary>
        /// Does not rebuild: returns null before the first GetStatics or PrepareLists call and may
        /// be stale while staticColsChanged is set.
        /// </summary>
        public List<BC_ColliderHolder.StaticCol> GetStaticsWeak() {
            return staticCols;
        }

        public List<BC_ColliderHolder.StaticCol> GetTriggers() {
            if (staticTriggers == null)
                staticTriggers = new List<BC_ColliderHolder.StaticCol>();
            if (staticTrigsChanged) {
                staticTrigsChanged = false;
                staticTriggers.Clear();
                if (staticTriggerSet != null && staticTriggerSet.Count > 0) {
                    staticTriggers.AddRange(staticTriggerSet);
                }
            }
            return staticTriggers;
        }

        public List<BC_ColliderHolder.StaticCol> GetTriggersWeak() {
            return staticTriggers;
        }



        /// <summary>
        /// Dynamic lists allow duplicates and get one entry per add, so callers clear them before
        /// reinserting.
        /// </summary>
        public List<BC_Collider> GetDynCols() {
            if (dynCols == null) dynCols = new List<BC_Collider>();
            return dynCols;
        }

        public List<BC_Collider> GetDynColsWeak() {
            return dynCols;
        }

        public List<BC_Collider> GetDynTriggers() {
            if (dynTrigs == null) dynTrigs = new List<BC_Collider>();
            return dynTrigs;
        }

        public List<BC_Collider> GetDynTriggersWeak() {
            return dynTrigs;
        }

        public List<BC_Body> GetBodies() {
            if (bodies == null) bodies = new List<BC_Body>();
            return bodies;
        }

        public List<BC_Body> GetBodiesWeak() {
            return bodies;
        }


        /// <summary>
        /// Counts the sets rather than the cached lists, so the total is current even while the
        /// lists are stale.
        /// </summary>
        public int TotalStaticSize {
            get {
                return (
                    (staticColSet == null ? 0 : staticColSet.Count)
                    + (staticTriggerSet == null ? 0 :  staticTriggerSet.Count)
                );
            }
        }

        public int TotalDynamicSize {
            get {
                return (
                    (bodies == null ? 0 : bodies.Count)
                    + (dynCols == null ? 0 : dynCols.Count)
                    + (dynTrigs == null ? 0 : dynTrigs.Count)
                );
            }
        }

        /// <summary>
        /// True for a freshly created cell and for one whose collections have all been emptied; the
        /// cell itself stays in the map.
        /// </summary>
        public bool Empty {
            get {
                return (
                    (staticColSet == null || staticColSet.Count == 0)
                    && (staticTriggerSet == null || staticTriggerSet.Count == 0)

                    && (dynCols == null || dynCols.Count == 0)
                    && (dynTrigs == null || dynTrigs.Count == 0)
                    && (bodies == null || bodies.Count == 0)
                );
            }
        }

        /// <summary>
        /// Clearing keeps the lists allocated and leaves all static data untouched.
        /// </summary>
        public void ClearDynamics() {
            if (dynCols != null) dynCols.Clear();
            if (dynTrigs != null) dynTrigs.Clear();
            if (bodies != null) bodies.Clear();
        }


        /// <summary>
        /// Rebuilds stale static lists ahead of reads, so the Weak getters return current contents
        /// afterwards.
        /// </summary>
        public void PrepareLists() {
            if (staticColsChanged) GetStatics();
            if (staticTrigsChanged) GetTriggers();
        }

        public bool IsChanged {
            get {
                return staticColsChanged || staticTrigsChanged;
            }
        }

        /// <summary>
        /// Combines ClearDynamics and PrepareLists in one pass; SetDynamics runs it on every cell.
        /// </summary>
        public void ClearAndPrepare() {
            if (dynCols != null) dynCols.Clear();
            if (dynTrigs != null) dynTrigs.Clear();
            if (bodies != null) bodies.Clear();

            if (staticColsChanged) GetStatics();
            if (staticTrigsChanged) GetTriggers();
        }


    }

    /// <summary>
    /// Routes dictionary key comparison through HashKey's typed Equals and its GetHashCode.
    /// </summary>
    public class HashKeyComparer : IEqualityComparer<HashKey> {
        public static readonly HashKeyComparer Instance = new HashKeyComparer();
        public bool Equals(HashKey x, HashKey y) {
            return x.Equals(y);
        }

        public int GetHashCode(HashKey obj) {
            return obj.GetHashCode();
        }
    }

    /// <summary>
    /// Map from cell key to cell; allHashes holds the same cells in creation order so sweeps over
    /// all cells avoid enumerating the dictionary.
    /// </summary>
    private Dictionary<HashKey, HashData> spaceHash = new Dictionary<HashKey, HashData>(HashKeyComparer.Instance);
    private List<HashData> allHashes = new List<HashData>();


    private void RegisterChange(HashData hash) {
    }


    /// <summary>
    /// Creates and registers an empty cell when the key is missing, so callers never get null;
    /// nothing in this class removes cells, so the map only grows.
    /// </summary>
    public HashData GetDataForKey(HashKey key) {
        HashData data;
        if (!spaceHash.TryGetValue(key, out data)) {
            data = new HashData(this);
            spaceHash.Add(key, data);
            allHashes.Add(data);
        }
        return data;
    }

    /// <summary>
    /// Returns null for a cell that was never created, without adding one.
    /// </summary>
    public HashData GetWeakDataForKey(HashKey key) {
        HashData data;
        spaceHash.TryGetValue(key, out data);
        return data;
    }



    /// <summary>
    /// The keys of the cells holding the two corners of bounds; every cell a collider with these
    /// bounds touches lies between them, both inclusive.
    /// </summary>
    public static void GetKeyBounds(Bounds bounds, out HashKey min, out HashKey max) {
        min = new HashKey(bounds.min);
        max = new HashKey(bounds.max);
    }

    /// <summary>
    /// Reuses savedList when given, clearing it first, or allocates one, and adds only cells that
    /// already exist. Example: bounds from (0,2,0) to (5,2,3) give keys (0,0,0) and (1,0,0), so two
    /// cells are looked up.
    /// </summary>
    public List<HashData> GetWeakData(Bounds bounds, List<HashData> savedList) {
        if (savedList == null) savedList = new List<HashData>();
        savedList.Clear();
        HashKey Min = new HashKey(bounds.min);
        HashKey Max = new HashKey(bounds.max);
        for (int y = Min.y; y <= Max.y; y++) {
            for (int z = Min.z; z <= Max.z; z++) {
                for (int x = Min.x; x <= Max.x; x++) {
                    HashData hash;
                    if (spaceHash.TryGetValue(new HashKey(x, y, z), out hash)) {
                        savedList.Add(hash);
                    }
                }
            }
        }
        return savedList;
    }


    /// <summary>
    /// Fast path when the bounds fit in one cell; otherwise every cell in the inclusive key box
    /// gets the collider.
    /// </summary>
    public void AddStatic(BC_ColliderHolder.StaticCol col) {
        HashKey HashMin, HashMax;
        GetKeyBounds(col.shape.Bounds, out HashMin, out HashMax);

        if (HashMin == HashMax) {
            GetDataForKey(HashMin).AddStaticCollider(col);
        }
        else {
            for (int y = HashMin.y; y <= HashMax.y; y++) {
                for (int z = HashMin.z; z <= HashMax.z; z++) {
                    for (int x = HashMin.x; x <= HashMax.x; x++) {
                        GetDataForKey(new HashKey(x, y, z)).AddStaticCollider(col);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks the cells of the shape's current Bounds, so it reaches the cells used at add time only
    /// if those bounds are unchanged; missing cells are created empty by GetDataForKey.
    /// </summary>
    public void RemoveStatic(BC_ColliderHolder.StaticCol col) {
        HashKey HashMin, HashMax;
        GetKeyBounds(col.shape.Bounds, out HashMin, out HashMax);

        if (HashMin == HashMax) {
            GetDataForKey(HashMin).RemoveStaticCollider(col);
        }
        else {
            for (int y = HashMin.y; y <= HashMax.y; y++) {
                for (int z = HashMin.z; z <= HashMax.z; z++) {
                    for (int x = HashMin.x; x <= HashMax.x; x++) {
                        GetDataForKey(new HashKey(x, y, z)).RemoveStaticCollider(col);
                    }
                }
            }
        }
    }

    public void AddStaticTrigger(BC_ColliderHolder.StaticCol col) {
        HashKey HashMin, HashMax;
        GetKeyBounds(col.shape.Bounds, out HashMin, out HashMax);

        if (HashMin == HashMax) {
            GetDataForKey(HashMin).AddStaticTrigger(col);
        }
        else {
            for (int y = HashMin.y; y <= HashMax.y; y++) {
                for (int z = HashMin.z; z <= HashMax.z; z++) {
                    for (int x = HashMin.x; x <= HashMax.x; x++) {
                        GetDataForKey(new HashKey(x, y, z)).AddStaticTrigger(col);
                    }
                }
            }
        }
    }

    public void RemoveStaticTrigger(BC_ColliderHolder.StaticCol col) {
        HashKey HashMin, HashMax;
        GetKeyBounds(col.shape.Bounds, out HashMin, out HashMax);

        if (HashMin == HashMax) {
            GetDataForKey(HashMin).RemoveStaticTrigger(col);
        }
        else {
            for (int y = HashMin.y; y <= HashMax.y; y++) {
                for (int z = HashMin.z; z <= HashMax.z; z++) {
                    for (int x = HashMin.x; x <= HashMax.x; x++) {
                        GetDataForKey(new HashKey(x, y, z)).RemoveStaticTrigger(col);
                    }
                }
            }
        }
    }


    /// <summary>
    /// A collider spanning several cells is appended to each, so one collider can appear in many
    /// cell lists.
    /// </summary>
    public void AddDynamic(BC_Collider col) {
        HashKey HashMin, HashMax;
        GetKeyBounds(col.Bounds, out HashMin, out HashMax);

        if (HashMin == HashMax) {
            var hash = GetDataForKey(HashMin);

            hash.GetDynCols().Add(col);
        }
        else {
            for (int y = HashMin.y; y <= HashMax.y; y++) {
                for (int z = HashMin.z; z <= HashMax.z; z++) {
                    for (int x = HashMin.x; x <= HashMax.x; x++) {
                        var hash = GetDataForKey(new HashKey(x, y, z));

                        hash.GetDynCols().Add(col);
                        RegisterChange(hash);
                    }
                }
            }
        }
    }

    public void AddDynamicTrigger(BC_Collider col) {
        HashKey HashMin, HashMax;
        GetKeyBounds(col.Bounds, out HashMin, out HashMax);

        if (HashMin == HashMax) {
            var hash = GetDataForKey(HashMin);
            hash.GetDynTriggers().Add(col);
        }
        else {
            for (int y = HashMin.y; y <= HashMax.y; y++) {
                for (int z = HashMin.z; z <= HashMax.z; z++) {
                    for (int x = HashMin.x; x <= HashMax.x; x++) {
                        var hash = GetDataForKey(new HashKey(x, y, z));
                        hash.GetDynTriggers().Add(col);
                        RegisterChange(hash);
                    }
                }
            }
        }
    }


    /// <summary>
    /// The dynamic flag picks MoveBounds instead of StaticBounds for the cell range.
    /// </summary>
    public void AddDynamic(BC_Body body, bool dynamic) {
        HashKey HashMin, HashMax;
        if (dynamic) GetKeyBounds(body.MoveBounds, out HashMin, out HashMax);
        else GetKeyBounds(body.StaticBounds, out HashMin, out HashMax);

        if (HashMin == HashMax) {
            var hash = GetDataForKey(HashMin);
            hash.GetBodies().Add(body);
        }
        else {
            for (int y = HashMin.y; y <= HashMax.y; y++) {
                for (int z = HashMin.z; z <= HashMax.z; z++) {
                    for (int x = HashMin.x; x <= HashMax.x; x++) {
                        var hash = GetDataForKey(new HashKey(x, y, z));
                        hash.GetBodies().Add(body);
                        RegisterChange(hash);
                    }
                }
            }
        }
    }




    /// <summary>
    /// Iterates from the end; insertion order makes no difference to the sets.
    /// </summary>
    public void AddStatics(List<BC_ColliderHolder.StaticCol> cols, List<BC_ColliderHolder.StaticCol> trigs) {
        // Add all of the given colliders
        for (int i = cols.Count - 1; i >= 0; --i) {
            AddStatic(cols[i]);
        }
        for (int i = trigs.Count - 1; i >= 0; --i) {
            AddStaticTrigger(trigs[i]);
        }
    }


    /// <summary>
    /// Adds on top of what the cells already hold, so repeated calls without a prior clear
    /// duplicate dynamic entries.
    /// </summary>
    public void AddDynamics(List<BC_Body> bodies, List<BC_Collider> dynCols, List<BC_Collider> dynTrigs, bool dynamic) {
        // Add all of the given colliders
        for (int i = dynCols.Count - 1; i >= 0; --i) {
            AddDynamic(dynCols[i]);
        }
        for (int i = dynTrigs.Count - 1; i >= 0; --i) {
            AddDynamicTrigger(dynTrigs[i]);
        }
        for (int i = bodies.Count - 1; i >= 0; --i) {
            AddDynamic(bodies[i], dynamic);
        }
    }

    /// <summary>
    /// Empties every cell's dynamic lists and rebuilds stale static lists before reinserting, so
    /// cells end up holding exactly the given objects plus their statics.
    /// </summary>
    public void SetDynamics(List<BC_Body> bodies, List<BC_Collider> dynCols, List<BC_Collider> dynTrigs, bool dynamic) {

        List<HashData> checkStatics = allHashes;
        for (int i = checkStatics.Count - 1; i >= 0; --i) {
            checkStatics[i].ClearAndPrepare();
        }

        for (int i = dynCols.Count - 1; i >= 0; --i) {
            AddDynamic(dynCols[i]);
        }
        for (int i = dynTrigs.Count - 1; i >= 0; --i) {
            AddDynamicTrigger(dynTrigs[i]);
        }
        for (int i = bodies.Count - 1; i >= 0; --i) {
            AddDynamic(bodies[i], dynamic);
        }
    }


    public void SetBodies(List<BC_Body> bodies, bool dynamic) {

        // Clears only body lists, and uses the Weak getter so cells that never held bodies get no
        // list; dynamic colliders and triggers stay.
        List<HashData> hashes = allHashes;
        for (int i = hashes.Count - 1; i >= 0; --i) {
            HashData hash = hashes[i];
            List<BC_Body> bodiesTmp = hash.GetBodiesWeak();
            if (bodiesTmp != null) bodiesTmp.Clear();
        }

        for (int i = bodies.Count - 1; i >= 0; --i) {
            AddDynamic(bodies[i], dynamic);
        }

    }


    /// <summary>
    /// Empties the dynamic lists in every cell but keeps the cells and their statics.
    /// </summary>
    public void ClearDynamics() {
        List<HashData> hashes = allHashes;
        for (int i = hashes.Count - 1; i >= 0; --i) {
            hashes[i].ClearDynamics();
        }
    }

    /// <summary>
    /// Returns the live map, not a copy; entries added through it would not appear in allHashes.
    /// </summary>
    public Dictionary<HashKey, HashData> GetMap() {
        return spaceHash;
    }

}
