/*
 * Routes physics hits into Hittable components and applies one shared HitData to each of them. The
 * ConvertInput overloads turn raycast, trace, collision or overlap results into HitInput records.
 * HandleHits then walks those records from last to first. It skips objects with no enabled
 * Hittable, and objects whose HitTarget is the attacker or is in an ignore list. For every
 * remaining object it moves the HitData to that hit's point and calls DoHit, and an optional
 * callback receives each hit that was not ignored. DefaultHitFunc applies the same filter and
 * DoHit to a single GameObject.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class AttackUtility
{
    public delegate void HitResultFunc(HitData inData, HitResult result, Hittable hittable);

    /// <summary>
    /// Returns true only when go has an enabled Hittable whose HitTarget is not self and DoHit did
    /// not report Ignored. Otherwise result is default and hittable is null, except that both are
    /// still filled in when DoHit itself returns Ignored.
    /// </summary>
    public static bool DefaultHitFunc(HitData inData, GameObject go, object self, out HitResult result, out Hittable hittable)
    {
        Hittable h = go.GetComponent<Hittable>();
        if (h != null && (!h.Disable) && h.HitTarget != self)
        {
            result = h.DoHit(inData);
            hittable = h;
            return !(result.result == HitResult.ResultMode.Ignored);
        }

        result = default(HitResult);
        hittable = null;
        return false;
    }

    /// <summary>
    /// Hits are walked from the end of the list backward. The first accepted hit uses QuickReset
    /// and every later one uses a full Reset; both move the hit data to that hit's point and
    /// normal. The flag flips only after a hit passes the filter, so skipped entries never use up
    /// the quick path. Example: with hits A, B, C where C belongs to self, C is skipped, B gets
    /// QuickReset and A gets Reset.
    /// </summary>
    public static void HandleHits(List<HitInput> hits, object self, HitData baseHitData, HitResultFunc onHit)
    {
        bool quick = true;
        for (int i = hits.Count - 1; i >= 0; --i)
        {
            HitInput hit = hits[i];
            Hittable h = hit.gameObject.GetComponent<Hittable>();
            // An object is skipped when it has no Hittable, when its Hittable is disabled, or when
            // it belongs to the attacker itself.
            if (h != null && (!h.Disable) && h.HitTarget != self)
            {
                if (quick)
                {
                    baseHitData.QuickReset(hit.point, hit.normal);
                }
                else
                {
                    baseHitData.Reset(hit.point, hit.normal);
                }
                HitResult res = h.DoHit(baseHitData);
                // onHit is optional: DoHit is still called when it is null, and Ignored results
                // are never forwarded to it.
                if (onHit != null && res.result != HitResult.ResultMode.Ignored)
                {
                    onHit(baseHitData, res, h);
                }

                quick = false;
            }
        }
    }

    /// <summary>
    /// Same walk as the overload above, except that an object is skipped when its HitTarget appears
    /// anywhere in ignore, matched with List.Contains, so ignore must not be null.
    /// </summary>
    public static void HandleHits(List<HitInput> hits, List<object> ignore, HitData baseHitData, HitResultFunc onHit)
    {
        bool quick = true;
        for (int i = hits.Count - 1; i >= 0; --i)
        {
            HitInput hit = hits[i];
            Hittable h = hit.gameObject.GetComponent<Hittable>();
            if (h != null && (!h.Disable) && (!ignore.Contains(h.HitTarget)))
            {
                if (quick)
                {
                    baseHitData.QuickReset(hit.point, hit.normal);
                }
                else
                {
                    baseHitData.Reset(hit.point, hit.normal);
                }
                HitResult res = h.DoHit(baseHitData);
                if (onHit != null && res.result != HitResult.ResultMode.Ignored)
                {
                    onHit(baseHitData, res, h);
                }

                quick = false;
            }
        }
    }

    /// <summary>
    /// One hit reduced to a point, a surface normal and the struck GameObject, whichever physics
    /// query produced it.
    /// </summary>
    public struct HitInput
    {
        public Vector3 point;
        public Vector3 normal;
        public GameObject gameObject;

        public HitInput(RaycastHit hit)
        {
            point = hit.point;
            // Raycast normals are normalized here; the trace, collision and explicit constructors
            // store the normal as given.
            normal = hit.normal.normalized;
            gameObject = hit.collider.gameObject;
        }

        public HitInput(BC_TraceHit hit)
        {
            point = hit.point;
            normal = hit.normal;
            gameObject = hit.collider.gameObject;
        }

        public HitInput(Collision col)
        {
            // Only the first contact of the collision supplies the point and normal.
            point = col.contacts[0].point;
            normal = col.contacts[0].normal;
            gameObject = col.gameObject;
        }

        public HitInput(CollisionDetector.CollisionData col)
        {
            point = col.point;
            normal = col.normal;
            gameObject = col.gameObject;
        }

        public HitInput(Vector3 P, Vector3 N, GameObject go)
        {
            point = P;
            normal = N;
            gameObject = go;
        }
    }

    public static List<HitInput> ConvertInput(List<RaycastHit> input)
    {
        List<HitInput> result = new List<HitInput>(input.Count);
        for (int i = 0; i < input.Count; ++i)
        {
            result.Add(new HitInput(input[i]));
        }
        return result;
    }

    public static List<HitInput> ConvertInput(List<BC_TraceHit> input)
    {
        List<HitInput> result = new List<HitInput>(input.Count);
        for (int i = 0; i < input.Count; ++i)
        {
            result.Add(new HitInput(input[i]));
        }
        return result;
    }

    public static List<HitInput> ConvertInput(RaycastHit[] input)
    {
        List<HitInput> result = new List<HitInput>(input.Length);
        for (int i = 0; i < input.Length; ++i)
        {
            result.Add(new HitInput(input[i]));
        }
        return result;
    }

    public static List<HitInput> ConvertInput(List<Collision> input)
    {
        List<HitInput> result = new List<HitInput>(input.Count);
        for (int i = 0; i < input.Count; ++i)
        {
            result.Add(new HitInput(input[i]));
        }
        return result;
    }

    /// <summary>
    /// Overlap results carry no per-collider contact, so every entry gets the same point and normal
    /// that the caller passed in.
    /// </summary>
    public static List<HitInput> ConvertInput(Collider[] input, Vector3 point, Vector3 normal)
    {
        List<HitInput> result = new List<HitInput>(input.Length);
        for (int i = 0; i < input.Length; ++i)
        {
            result.Add(new HitInput(point, normal, input[i].gameObject));
        }
        return result;
    }

    public static List<HitInput> ConvertInput(BC_Collider[] input, Vector3 point, Vector3 normal)
    {
        List<HitInput> result = new List<HitInput>(input.Length);
        for (int i = 0; i < input.Length; ++i)
        {
            result.Add(new HitInput(point, normal, input[i].gameObject));
        }
        return result;
    }

    public static List<HitInput> ConvertInput(List<Collider> input, Vector3 point, Vector3 normal)
    {
        List<HitInput> result = new List<HitInput>(input.Count);
        for (int i = 0; i < input.Count; ++i)
        {
            result.Add(new HitInput(point, normal, input[i].gameObject));
        }
        return result;
    }

    public static List<HitInput> ConvertInput(List<BC_Collider> input, Vector3 point, Vector3 normal)
    {
        List<HitInput> result = new List<HitInput>(input.Count);
        for (int i = 0; i < input.Count; ++i)
        {
            result.Add(new HitInput(point, normal, input[i].gameObject));
        }
        return result;
    }
}
