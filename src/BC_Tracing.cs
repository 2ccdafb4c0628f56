/*
 * Answers sweep and overlap queries against the colliders stored in the spatial hash held by
 * BC_ColliderHolder. Each public query moves the query shape to its start point and builds a
 * bounding box from it. It then collects the hash cells under that box and, for each cell, tests
 * the static colliders, the loose dynamic colliders and the colliders of each body, plus the
 * matching trigger lists when asked. The shape's center is put back before returning.
 * Single-result sweeps keep the earliest time of impact by shrinking the sweep limit as hits are
 * found, while the "All" variants hand each hit to a callback that can stop the search by
 * returning true. Ray, point and sphere queries reuse one point and one sphere held by the
 * instance, and every query fills the same static cell list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class BC_Tracing
{
    /// <summary>
    /// Called once per collider hit by an "All" sweep; returning true stops the whole query at
    /// once.
    /// </summary>
    public delegate bool CastHitFunc(BC_TraceHit hit);

    /// <summary>
    /// Wraps a CastHitFunc as an IBC_TraceFunc, so the delegate overloads run through the same
    /// interface-based path as callers that pass their own handler.
    /// </summary>
    private struct TraceFuncDelegate : IBC_TraceFunc
    {
        private CastHitFunc func;

        public TraceFuncDelegate(CastHitFunc func)
        {
            this.func = func;
        }

        public bool HandleHit(BC_TraceHit hit)
        {
            return func(hit);
        }
    }

    /// <summary>
    /// Called once per overlapping collider by an "All" overlap query; returning true stops the
    /// query.
    /// </summary>
    public delegate bool OverlapHitFunc(BC_OverlapHit hit);

    /// <summary>
    /// Wraps an OverlapHitFunc as an IBC_OverlapFunc for the delegate overloads of the overlap
    /// queries.
    /// </summary>
    private struct OverlapFuncDelegate : IBC_OverlapFunc
    {
        private OverlapHitFunc func;

        public OverlapFuncDelegate(OverlapHitFunc func)
        {
            this.func = func;
        }

        public bool HandleHit(BC_OverlapHit hit)
        {
            return func(hit);
        }
    }


    /// <summary>
    /// Filled on first read of Holder and reused after that.
    /// </summary>
    BC_ColliderHolder savedHolder;
    /// <summary>
    /// Colliders already reported in the current "All" query. It is cleared at the start of each
    /// one, so a collider stored in several hash cells reaches the callback only once per query.
    /// </summary>
    HashSet<BC_Collider> savedignoreSet = new HashSet<BC_Collider>();
    /// <summary>
    /// Point shape reused by RayCast and OverlapPoint; its center is moved to the query position
    /// for the call and then put back.
    /// </summary>
    BC_Point savedPoint = new BC_Point(Vector3.zero);
    /// <summary>
    /// Sphere reused by the sphere queries; Update resets its center and radius on each call.
    /// </summary>
    BC_Sphere savedSphere = new BC_Sphere(Vector3.zero, 1);
    /// <summary>
    /// Static buffer for hash cells, shared by all instances and every query; each query passes it
    /// to GetWeakData and works on the list returned.
    /// </summary>
    static List<BC_SpaceHash.HashData> savedHashList = new List<BC_SpaceHash.HashData>();

    /// <summary>
    /// Shared instance; the saved holder, ignore set and shapes above belong to it.
    /// </summary>
    public static readonly BC_Tracing Instance = new BC_Tracing();

    /// <summary>
    /// Gets BC_ColliderHolder.Instance the first time it finds no cached holder, then returns the
    /// cached one.
    /// </summary>
    BC_ColliderHolder Holder
    {
        get 
        {
            if (savedHolder == null)
                savedHolder = BC_ColliderHolder.Instance;
            return savedHolder;
        }
    }

    /// <summary>
    /// Finds the earliest sweep hit among the given static colliders. The current hit.t is passed
    /// as the sweep limit, so once a hit is stored, later candidates replace it only when
    /// GenericSATSweep reports them within that shorter range. closestCol and hit carry the best
    /// result across calls, which is why ConvexCast seeds t = 1 and passes the same refs to every
    /// list. Returns true only if this call replaced the result.
    /// </summary>
    static bool CollideStatics(BC_Shape s0, Bounds c0bounds, Vector3 V0, int l0c, List<BC_ColliderHolder.StaticCol> statics, ref BC_Collider closestCol, ref BC_Sweeps.SweepHit hit)
    {
        bool ret = false;
        for (int j = statics.Count - 1; j >= 0; j--)
        {
            var C = statics[j];
            // The collider's mask must share at least one bit with l0c; the default layer of -1
            // has every bit set, so with it only a zero mask is skipped.
            if ((C.layerMask & l0c) == 0)
                continue;
            // c0bounds covers the whole swept path, so a collider outside it cannot be hit and
            // skips the SAT sweep.
            if (!c0bounds.Intersects(C.shape.Bounds))
                continue;
            BC_Sweeps.SweepHit hit2;
            if (BC_Sweeps.GenericSATSweep(s0, C.shape, V0, hit.t, out hit2))
            {
                hit = hit2;
                closestCol = C.collider;
                ret = true;
            }
        }
        return ret;
    }

    /// <summary>
    /// Reports every static collider hit anywhere on the full path (limit 1), not just the nearest,
    /// in list order rather than by time. Returns -1 when the callback asks to stop, 1 if at least
    /// one hit was reported, and 0 if none.
    /// </summary>
    static int TraceStatics(BC_Shape s0, Bounds c0bounds, Vector3 V0, int l0c, List<BC_ColliderHolder.StaticCol> statics, HashSet<BC_Collider> ignore, IBC_TraceFunc onHit)
    {
        bool collided = false;
        for (int j = statics.Count - 1; j >= 0; j--)
        {
            var C = statics[j];
            if ((C.layerMask & l0c) == 0 || ignore.Contains(C.collider))
                continue;
            if (!c0bounds.Intersects(C.shape.Bounds))
                continue;
            BC_Sweeps.SweepHit hit;
            if (BC_Sweeps.GenericSATSweep(s0, C.shape, V0, 1, out hit))
            {
                collided = true;
                // s0.Center - V0 * t equals from + (to - from) * t, the shape's center at impact.
                // The contact point is the collider's closest point to that center. For example,
                // from (0,0,0), to (10,0,0) and t 0.3 give a center of (3,0,0).
                if (onHit.HandleHit(new BC_TraceHit(C.shape.GetClosestPoint(s0.Center - V0 * hit.t), hit.N.normalized, hit.t, C.collider)))
                    return -1;
                // Added only after the callback returns false, so a later cell that holds the same
                // collider skips it.
                ignore.Add(C.collider);
            }
        }
        return collided ? 1 : 0;
    }

    /// <summary>
    /// Stops at the first static collider that overlaps, in reverse list order, which need not be
    /// the deepest one. The separation direction from GenericSATIntersect goes into hit.
    /// </summary>
    static bool OverlapStatics(BC_Shape s0, Bounds c0bounds, int l0c, List<BC_ColliderHolder.StaticCol> statics, ref BC_OverlapHit hit)
    {
        for (int j = statics.Count - 1; j >= 0; j--)
        {
            var C = statics[j];
            if ((C.layerMask & l0c) == 0)
                continue;
            if (!c0bounds.Intersects(C.shape.Bounds))
                continue;

            Vector3 dir;
            if (BC_Intersections.GenericSATIntersect(s0, C.shape, out dir))
            {
                hit = new BC_OverlapHit(dir, C.collider);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Overlap counterpart of TraceStatics, with the same -1 / 1 / 0 result and the same use of the
    /// ignore set.
    /// </summary>
    static int OverlapStaticsAll<F>(BC_Shape s0, Bounds c0Bounds, int l0c, List<BC_ColliderHolder.StaticCol> statics, HashSet<BC_Collider> ignore, F onHit)
        where F : IBC_OverlapFunc
    {
        bool collided = false;
        for (int j = statics.Count - 1; j >= 0; j--)
        {
            var C = statics[j];
            if ((C.layerMask & l0c) == 0 || ignore.Contains(C.collider))
                continue;
            if (!c0Bounds.Intersects(C.shape.Bounds))
                continue;

            Vector3 dir;
            if (BC_Intersections.GenericSATIntersect(s0, C.shape, out dir))
            {
                collided = true;
                if (onHit.HandleHit(new BC_OverlapHit(dir, C.collider)))
                    return -1;
                ignore.Add(C.collider);
            }
        }
        return collided ? 1 : 0;
    }


    /// <summary>
    /// Same running nearest-hit search as CollideStatics, but over BC_Collider lists, reading
    /// LayerMask and Shape from each collider. It serves loose dynamic colliders, body colliders
    /// and dynamic triggers.
    /// </summary>
    static bool CollideDynamics(BC_Shape s0, Bounds c0bounds, Vector3 V0, int l0c, List<BC_Collider> dynCols, ref BC_Collider closestCol, ref BC_Sweeps.SweepHit hit)
    {
        bool ret = false;
        for (int j = dynCols.Count - 1; j >= 0; j--)
        {
            var C = dynCols[j];
            if ((C.LayerMask & l0c) == 0)
                continue;
            var shape = C.Shape;
            if (!c0bounds.Intersects(shape.Bounds))
                continue;
            BC_Sweeps.SweepHit hit2;
            if (BC_Sweeps.GenericSATSweep(s0, shape, V0, hit.t, out hit2))
            {
                hit = hit2;
                closestCol = C;
                ret = true;
            }
        }
        return ret;
    }

    /// <summary>
    /// Same reporting and -1 / 1 / 0 result as TraceStatics, for BC_Collider lists.
    /// </summary>
    static int TraceDynamics(BC_Shape s0, Bounds c0Bounds, Vector3 V0, int l0c, List<BC_Collider> dynCols, HashSet<BC_Collider> ignore, IBC_TraceFunc onHit)
    {
        bool collided = false;
        for (int j = dynCols.Count - 1; j >= 0; j--)
        {
            var C = dynCols[j];
            if ((C.LayerMask & l0c) == 0 || ignore.Contains(C))
                continue;
            var shape = C.Shape;
            if (!c0Bounds.Intersects(shape.Bounds))
                continue;
            BC_Sweeps.SweepHit hit;
            if (BC_Sweeps.GenericSATSweep(s0, shape, V0, 1, out hit))
            {
                collided = true;
                if (onHit.HandleHit(new BC_TraceHit(shape.GetClosestPoint(s0.Center - V0 * hit.t), hit.N.normalized, hit.t, C)))
                    return -1;
                ignore.Add(C);
            }
        }
        return collided ? 1 : 0;
    }

    /// <summary>
    /// First-overlap search as in OverlapStatics, for BC_Collider lists.
    /// </summary>
    static bool OverlapDynamics(BC_Shape s0, Bounds c0Bounds, int l0c, List<BC_Collider> dynCols, ref BC_OverlapHit hit)
    {
        for (int j = dynCols.Count - 1; j >= 0; j--)
        {
            var C = dynCols[j];
            if ((C.LayerMask & l0c) == 0)
                continue;
            var shape = C.Shape;
            if (!c0Bounds.Intersects(shape.Bounds))
                continue;

            Vector3 dir;
            if (BC_Intersections.GenericSATIntersect(s0, shape, out dir))
            {
                hit = new BC_OverlapHit(dir, C);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same as OverlapStaticsAll, for BC_Collider lists.
    /// </summary>
    static int OverlapDynamicsAll<F>(BC_Shape s0, Bounds c0Bounds, int l0c, List<BC_Collider> dynCols, HashSet<BC_Collider> ignore, F onHit)
        where F : IBC_OverlapFunc
    {
        bool collided = false;
        for (int j = dynCols.Count - 1; j >= 0; j--)
        {
            var C = dynCols[j];
            if ((C.LayerMask & l0c) == 0 || ignore.Contains(C))
                continue;
            var shape = C.Shape;
            if (!c0Bounds.Intersects(shape.Bounds))
                continue;

            Vector3 dir;
            if (BC_Intersections.GenericSATIntersect(s0, shape, out dir))
            {
                collided = true;
                if (onHit.HandleHit(new BC_OverlapHit(dir, C)))
                    return -1;
                ignore.Add(C);
            }
        }
        return collided ? 1 : 0;
    }

    /// <summary>
    /// Sweeps shape from from to to and returns the earliest hit over all reachable colliders.
    /// hit.t is the fraction of the path travelled, from 0 to 1. The shape's center is set to from
    /// for the call, so its Bounds and the SAT sweeps start there.
    /// </summary>
    public bool ConvexCast(BC_Shape shape, Vector3 from, Vector3 to, out BC_TraceHit hit, int layer = -1, bool withTriggers = false)
    {
        Vector3 c0pos = shape.Center;
        shape.Center = from;

        // V0 points from the end back to the start. The sweep calls and the hit-point formula use
        // this reversed vector.
        Vector3 V0 = from - to;

        BC_SpaceHash space = Holder.GetStaticHash();
        Bounds c0bounds = shape.Bounds;
        // The box is moved toward to by half the path and grown by the path length on each axis,
        // so it covers both ends. For example, a box of size 1 at (0,0,0) swept to (10,0,0) gets
        // center (5,0,0) and size (11,1,1).
        c0bounds.center -= V0 * 0.5f;
        c0bounds.size += BC_Utils.Math.AbsVec(V0);

        // Cells under the swept box, held in the shared static buffer.
        var dataList = space.GetWeakData(c0bounds, savedHashList);

        BC_Collider closestCol = null;
        // A limit of t = 1 allows the whole path; each accepted hit lowers it for every later
        // test.
        var retHit = new BC_Sweeps.SweepHit { t = 1 };

        // retHit and closestCol carry across all cells and all lists, so the final result is the
        // nearest hit found anywhere, not per cell.
        for (int i = dataList.Count - 1; i >= 0; i--)
        {
            var data0 = dataList[i];
            var statics = data0.GetStaticsWeak();
            if (statics != null)
                CollideStatics(shape, c0bounds, V0, layer, statics, ref closestCol, ref retHit);

            var dynCols = data0.GetDynColsWeak();
            if (dynCols != null)
                CollideDynamics(shape, c0bounds, V0, layer, dynCols, ref closestCol, ref retHit);

            // Each body's colliders are swept one list at a time with the same running limit.
            var dynBodies = data0.GetBodiesWeak();
            if (dynBodies != null)
            {
                for (int j = dynBodies.Count - 1; j >= 0; j--)
                {
                    var B = dynBodies[j];
                    var bCols = B.GetColliders();
                    CollideDynamics(shape, c0bounds, V0, layer, bCols, ref closestCol, ref retHit);
                }
            }

            // Triggers join the same nearest-hit search only when asked, so a trigger in front of
            // a solid collider is the one returned.
            if (withTriggers)
            {
                var triggers = data0.GetTriggersWeak();
                if (triggers != null)
                    CollideStatics(shape, c0bounds, V0, layer, triggers, ref closestCol, ref retHit);

                var dynTrigs = data0.GetDynTriggersWeak();
                if (dynTrigs != null)
                    CollideDynamics(shape, c0bounds, V0, layer, dynTrigs, ref closestCol, ref retHit);

                if (dynBodies != null)
                {
                    for (int j = dynBodies.Count - 1; j >= 0; j--)
                    {
                        var B = dynBodies[j];
                        var bTrigs = B.GetTriggers();
                        CollideDynamics(shape, c0bounds, V0, layer, bTrigs, ref closestCol, ref retHit);
                    }
                }
            }
        }

        // Center restored before building the result; the hit point below uses from and to
        // directly.
        shape.Center = c0pos;
        if (closestCol != null)
        {
            // Lerp(from, to, t) is the shape's center at impact; the contact point is the hit
            // collider's closest point to it.
            hit = new BC_TraceHit(closestCol.Shape.GetClosestPoint(Vector3.Lerp(from, to, retHit.t)),
                retHit.N.normalized, retHit.t, closestCol);
            return true;
        }

        // On a miss, hit is left at its default value.
        hit = new BC_TraceHit();
        return false;
    }

    /// <summary>
    /// Runs an "All" sweep over every cell in the same order as ConvexCast: statics, loose
    /// dynamics, body colliders, then the trigger lists if asked. Returns true as soon as a
    /// callback stops the search, otherwise whether anything was hit. ignoreSet is cleared first so
    /// colliders from an earlier query are not hidden.
    /// </summary>
    static bool CollideAllInBounds(BC_Shape shape, Bounds bounds, Vector3 V0, BC_SpaceHash space,
        IBC_TraceFunc onHit, HashSet<BC_Collider> ignoreSet, int layer, bool withTriggers,
        List<BC_SpaceHash.HashData> dataList)
    {
        // dataList is reassigned to the list GetWeakData returns, and the loop uses that list.
        dataList = space.GetWeakData(bounds, dataList);
        bool collided = false;
        ignoreSet.Clear();

        for (int i = dataList.Count - 1; i >= 0; i--)
        {
            var sh = dataList[i];
            var statics = sh.GetStaticsWeak();
            if (statics != null)
            {
                int t = TraceStatics(shape, bounds, V0, layer, statics, ignoreSet, onHit);
                // A stop request skips every remaining list and cell.
                if (t == -1)
                    return true;
                collided |= t != 0;
            }
            var dynCols = sh.GetDynColsWeak();
            if (dynCols != null)
            {
                int t = TraceDynamics(shape, bounds, V0, layer, dynCols, ignoreSet, onHit);
                if (t == -1)
                    return true;
                collided |= t != 0;
            }
            var dynBodies = sh.GetBodiesWeak();
            if (dynBodies != null)
            {
                for (int j = dynBodies.Count - 1; j >= 0; j--)
                {
                    var B = dynBodies[j];
                    var bCols = B.GetColliders();
                    int t = TraceDynamics(shape, bounds, V0, layer, bCols, ignoreSet, onHit);
                    if (t == -1)
                        return true;
                    collided |= t != 0;
                }
            }
            if (withTriggers)
            {
                var triggers = sh.GetTriggersWeak();
                if (triggers != null)
                {
                    int t = TraceStatics(shape, bounds, V0, layer, triggers, ignoreSet, onHit);
                    if (t == -1)
                        return true;
                    collided |= t == 1;
                }
                var dynTrigs = sh.GetDynTriggersWeak();
                if (dynTrigs != null)
                {
                    int t = TraceDynamics(shape, bounds, V0, layer, dynTrigs, ignoreSet, onHit);
                    if (t == -1)
                        return true;
                    collided |= t == 1;
                }
                if (dynBodies != null)
                {
                    for (int j = dynBodies.Count - 1; j >= 0; j--)
                    {
                        var B = dynBodies[j];
                        var bTrigs = B.GetTriggers();
                        int t = TraceDynamics(shape, bounds, V0, layer, bTrigs, ignoreSet, onHit);
                        if (t == -1)
                            return true;
                        collided |= t != 0;
                    }
                }
            }
        }

        return collided;
    }

    /// <summary>
    /// Reports every collider touched along from→to in cell and list order, not sorted by t.
    /// ConvexCast is the way to get only the nearest hit. The swept box is built as in ConvexCast.
    /// </summary>
    public bool ConvexCastAll(BC_Shape shape, Vector3 from, Vector3 to, IBC_TraceFunc onHit, int layer = -1, bool withTriggers = false)
    {
        Vector3 c0pos = shape.Center;
        shape.Center = from;

        Vector3 V0 = from - to;

        BC_SpaceHash space = Holder.GetStaticHash();
        Bounds c0bounds = shape.Bounds;
        c0bounds.center -= V0 * 0.5f;
        c0bounds.size += BC_Utils.Math.AbsVec(V0);

        if (savedignoreSet == null)
            savedignoreSet = new HashSet<BC_Collider>();

        // Uses the instance's ignore set and the static cell buffer; both are refilled by each
        // call.
        bool ret = CollideAllInBounds(shape, c0bounds, V0, space, onHit, savedignoreSet, layer, withTriggers, savedHashList);

        // Restores the caller's center before returning.
        shape.Center = c0pos;
        return ret;
    }

    /// <summary>
    /// Delegate overload; wraps onHit and forwards to the interface version.
    /// </summary>
    public bool ConvexCastAll(BC_Shape shape, Vector3 from, Vector3 to, CastHitFunc onHit, int layer = -1, bool withTriggers = false)
    {
        return ConvexCastAll(shape, from, to, new TraceFuncDelegate(onHit), layer, withTriggers);
    }

    /// <summary>
    /// Checks the same categories in the same order and returns at the first overlap, so when
    /// several colliders overlap, the one reported depends on cell and list order. Returns false
    /// with hit at its default when nothing overlaps.
    /// </summary>
    static bool OverlapInBounds(BC_Shape shape, Bounds bounds, BC_SpaceHash space, int layer, bool withTriggers, List<BC_SpaceHash.HashData> dataList, out BC_OverlapHit hit)
    {
        dataList = space.GetWeakData(bounds, dataList);
        hit = new BC_OverlapHit();

        for (int i = dataList.Count - 1; i >= 0; i--)
        {
            var sh = dataList[i];
            var statics = sh.GetStaticsWeak();
            if (statics != null && OverlapStatics(shape, bounds, layer, statics, ref hit))
                return true;
            var dynCols = sh.GetDynColsWeak();
            if (dynCols != null && OverlapDynamics(shape, bounds, layer, dynCols, ref hit))
                return true;
            var dynBodies = sh.GetBodiesWeak();
            if (dynBodies != null)
            {
                for (int j = dynBodies.Count - 1; j >= 0; j--)
                {
                    var B = dynBodies[j];
                    var bCols = B.GetColliders();
                    if (OverlapDynamics(shape, bounds, layer, bCols, ref hit))
                        return true;
                }
            }
            if (withTriggers)
            {
                var triggers = sh.GetTriggersWeak();
                if (triggers != null && OverlapStatics(shape, bounds, layer, triggers, ref hit))
                    return true;
                var dynTrigs = sh.GetDynTriggersWeak();
                if (dynTrigs != null && OverlapDynamics(shape, bounds, layer, dynTrigs, ref hit))
                    return true;
                if (dynBodies != null)
                {
                    for (int j = dynBodies.Count - 1; j >= 0; j--)
                    {
                        var B = dynBodies[j];
                        var bTrigs = B.GetTriggers();
                        if (OverlapDynamics(shape, bounds, layer, bTrigs, ref hit))
                            return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Overlap counterpart of CollideAllInBounds. It clears the ignore set first and returns true
    /// if a callback stopped the search or anything overlapped.
    /// </summary>
    static bool OverlapAllInBounds<F>(BC_Shape shape, Bounds bounds, BC_SpaceHash space, int layer, bool withTriggers, HashSet<BC_Collider> ignore, List<BC_SpaceHash.HashData> dataList, F onHit) where F : IBC_OverlapFunc
    {
        dataList = space.GetWeakData(bounds, dataList);
        bool collided = false;
        ignore.Clear();

        for (int i = dataList.Count - 1; i >= 0; i--)
        {
            var sh = dataList[i];
            var statics = sh.GetStaticsWeak();
            if (statics != null)
            {
                int t = OverlapStaticsAll(shape, bounds, layer, statics, ignore, onHit);
                if (t == -1)
                    return true;
                collided |= t != 0;
            }
            var dynCols = sh.GetDynColsWeak();
            if (dynCols != null)
            {
                int t = OverlapDynamicsAll(shape, bounds, layer, dynCols, ignore, onHit);
                if (t == -1)
                    return true;
                collided |= t != 0;
            }
            var dynBodies = sh.GetBodiesWeak();
            if (dynBodies != null)
            {
                for (int j = dynBodies.Count - 1; j >= 0; j--)
                {
                    var B = dynBodies[j];
                    var bCols = B.GetColliders();
                    int t = OverlapDynamicsAll(shape, bounds, layer, bCols, ignore, onHit);
                    if (t == -1)
                        return true;
                    collided |= t != 0;
                }
            }
            if (withTriggers)
            {
                var triggers = sh.GetTriggersWeak();
                if (triggers != null)
                {
                    int t = OverlapStaticsAll(shape, bounds, layer, triggers, ignore, onHit);
                    if (t == -1)
                        return true;
                    collided |= t != 0;
                }
                var dynTrigs = sh.GetDynTriggersWeak();
                if (dynTrigs != null)
                {
                    int t = OverlapDynamicsAll(shape, bounds, layer, dynTrigs, ignore, onHit);
                    if (t == -1)
                        return true;
                    collided |= t != 0;
                }
                if (dynBodies != null)
                {
                    for (int j = dynBodies.Count - 1; j >= 0; j--)
                    {
                        var B = dynBodies[j];
                        var bTrigs = B.GetTriggers();
                        int t = OverlapDynamicsAll(shape, bounds, layer, bTrigs, ignore, onHit);
                        if (t == -1)
                            return true;
                        collided |= t != 0;
                    }
                }
            }
        }

        return collided;
    }

    /// <summary>
    /// Places shape at P and tests it where it stands. Its own Bounds select the cells, since
    /// nothing moves.
    /// </summary>
    public bool OverlapConvex(BC_Shape shape, Vector3 P, out BC_OverlapHit hit, int layer = -1, bool withTriggers = false)
    {
        Vector3 c0pos = shape.Center;
        shape.Center = P;

        BC_SpaceHash space = Holder.GetStaticHash();
        bool ret = OverlapInBounds(shape, shape.Bounds, space, layer, withTriggers, savedHashList, out hit);

        shape.Center = c0pos;
        return ret;
    }

    /// <summary>
    /// Like OverlapConvex, but reports every overlapping collider. The generic handler is passed
    /// unchanged down to OverlapAllInBounds.
    /// </summary>
    public bool OverlapConvexAll<F>(BC_Shape shape, Vector3 P, F onHit, int layer = -1,
        bool withTriggers = false) where F : IBC_OverlapFunc
    {
        Vector3 c0pos = shape.Center;
        shape.Center = P;

        BC_SpaceHash space = Holder.GetStaticHash();

        if (savedignoreSet == null)
            savedignoreSet = new HashSet<BC_Collider>();
        bool ret = OverlapAllInBounds(shape, shape.Bounds, space, layer, withTriggers, savedignoreSet, savedHashList, onHit);

        shape.Center = c0pos;
        return ret;
    }

    /// <summary>
    /// Delegate overload; wraps onHit before forwarding.
    /// </summary>
    public bool OverlapConvexAll(BC_Shape shape, Vector3 P, OverlapHitFunc onHit, int layer = -1, bool withTriggers = false)
    {
        return OverlapConvexAll(shape, P, new OverlapFuncDelegate(onHit), layer, withTriggers);
    }

    /// <summary>
    /// A ray is a sweep of the saved point shape, so hit.t is again the fraction of the way from
    /// from to to.
    /// </summary>
    public bool RayCast(Vector3 from, Vector3 to, out BC_TraceHit hit, int layer = -1, bool withTriggers = false)
    {
        return ConvexCast(savedPoint, from, to, out hit, layer, withTriggers);
    }

    /// <summary>
    /// Reports every collider crossed by the ray, through the saved point shape.
    /// </summary>
    public bool RayCastAll(Vector3 from, Vector3 to, IBC_TraceFunc onHit, int layer = -1, bool withTriggers = false)
    {
        return ConvexCastAll(savedPoint, from, to, onHit, layer, withTriggers);
    }

    /// <summary>
    /// Delegate overload of RayCastAll.
    /// </summary>
    public bool RayCastAll(Vector3 from, Vector3 to, CastHitFunc onHit, int layer = -1, bool withTriggers = false)
    {
        return ConvexCastAll(savedPoint, from, to, new TraceFuncDelegate(onHit), layer, withTriggers);
    }

    /// <summary>
    /// Tests whether the saved point shape placed at P overlaps any collider.
    /// </summary>
    public bool OverlapPoint(Vector3 P, out BC_OverlapHit hit, int layer = -1, bool withTriggers = false)
    {
        return OverlapConvex(savedPoint, P, out hit, layer, withTriggers);
    }

    /// <summary>
    /// Reports every collider containing P to onHit.
    /// </summary>
    public bool OverlapPointAll(Vector3 P, IBC_OverlapFunc onHit, int layer = -1, bool withTriggers = false)
    {
        return OverlapConvexAll(savedPoint, P, onHit, layer, withTriggers);
    }

    public bool OverlapPointAll(Vector3 P, OverlapHitFunc onHit, int layer = -1, bool withTriggers = false)
    {
        return OverlapConvexAll(savedPoint, P, new OverlapFuncDelegate(onHit), layer, withTriggers);
    }

    /// <summary>
    /// Update sets the sphere's center and radius. OverlapConvex then sets the center to P again
    /// and puts it back to P afterwards.
    /// </summary>
    public bool OverlapSphere(Vector3 P, float radius, out BC_OverlapHit hit, int layer = -1, bool withTriggers = false)
    {
        savedSphere.Update(P, radius);
        return OverlapConvex(savedSphere, P, out hit, layer, withTriggers);
    }

    /// <summary>
    /// Reports every collider the sphere at P overlaps.
    /// </summary>
    public bool OverlapSphereAll<F>(Vector3 P, float radius, F onHit, int layer = -1, bool withTriggers = false) where F : IBC_OverlapFunc
    {
        savedSphere.Update(P, radius);
        return OverlapConvexAll(savedSphere, P, onHit, layer, withTriggers);
    }

    /// <summary>
    /// Delegate overload of OverlapSphereAll.
    /// </summary>
    public bool OverlapSphereAll(Vector3 P, float radius, OverlapHitFunc onHit, int layer = -1, bool withTriggers = false)
    {
        savedSphere.Update(P, radius);
        return OverlapConvexAll(savedSphere, P, new OverlapFuncDelegate(onHit), layer, withTriggers);
    }

    /// <summary>
    /// Places the saved sphere at from with the given radius. ConvexCastAll then sweeps it toward
    /// to and restores its center to from.
    /// </summary>
    public bool SphereCastAll(Vector3 from, Vector3 to, float radius, IBC_TraceFunc onHit, int layer = -1, bool withTriggers = false)
    {
        savedSphere.Update(from, radius);
        return ConvexCastAll(savedSphere, from, to, onHit, layer, withTriggers);
    }
        
}
