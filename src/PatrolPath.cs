/*
 * Turns the world positions of this object's children into a route and tells a follower where to
 * head along it. Each instance joins a static list on Awake and leaves it on OnDestroy;
 * GetPathById and GetPathByName search that list. A caller gets a start from GetClosestPoint, then
 * passes each returned WayPoint back to GetNextPoint with its current position.
 */
using UnityEngine;
using System.Collections.Generic;

public class PatrolPath : MonoBehaviour {

    [SerializeField]
    private int _pathId;

    [SerializeField]
    private bool _loop;

    public struct WayPoint
    {
        public Vector3 pos;
        public int index;
        public bool isAtEnd;

        public WayPoint(Vector3 P, int index, bool atEnd = false)
        {
            pos = P;
            this.index = index;
            isAtEnd = atEnd;
        }
    }

    private static List<PatrolPath> allPaths = new List<PatrolPath>();

    void Awake()
    {
        allPaths.Add(this);
    }

    void OnDestroy()
    {
        allPaths.Remove(this);
    }

    private List<Vector3> savedPoints;
    private List<Vector3> WayPoints
    {
        get
        {
            // Positions are read once and cached, so children moved later are ignored; an empty
            // cache is re-read on every access.
            if (savedPoints == null || savedPoints.Count == 0)
            {
                int CC = transform.childCount;
                savedPoints = new List<Vector3>(CC);
                for (int i = 0; i < transform.childCount; ++i)
                {
                    savedPoints.Add(transform.GetChild(i).position);
                }
            }

            return savedPoints;
        }
    }

    public WayPoint GetClosestPoint(Vector3 P)
    {
        List<Vector3> P1P2 = WayPoints;

        float BestSqr = (P1P2[0] - P).sqrMagnitude;
        int BestIndex = 0;
        for (int i = P1P2.Count - 1; i > 0; --i)
        {
            float CurSqr = (P1P2[i] - P).sqrMagnitude;
            if (CurSqr < BestSqr)
            {
                BestSqr = CurSqr;
                BestIndex = i;
            }
        }

        Vector3 P1 = P1P2[BestIndex];

        // Only the segment leaving the nearest point is used; a non-looping path's last point has
        // none, so it is returned as the end. At least one child is required, as index 0 is read
        // above.
        if (BestIndex+1 >= P1P2.Count && !_loop)
        {
            return new WayPoint(P1, BestIndex, true);
        }

        int nextIndex = BestIndex + 1;
        if (nextIndex >= P1P2.Count) nextIndex = 0;

        Vector3 P2 = P1P2[nextIndex];
        // P1 (0,0,0), P2 (4,0,0) and P (1,0,3) give 4 / 16 = 0.25, so the result is (1,0,0).
        float Amt = Mathf.Clamp01(Vector3.Dot(P - P1, P2 - P1) / (P2 - P1).sqrMagnitude);
        return new WayPoint(Vector3.Lerp(P1, P2, Amt), BestIndex);        
    }

    public WayPoint GetNextPoint(WayPoint current, Vector3 P)
    {
        List<Vector3> P1P2 = WayPoints;

        if (current.index+1 >= P1P2.Count && !_loop)
        {
            return current;
        }

        Vector3 P1 = P1P2[current.index];
        Vector3 P2 = P1P2[(current.index+1) % P1P2.Count];

        // Within 1 unit of the stored position the aim moves to the segment end; current is a
        // copy, so this reaches the caller only through the return.
        if ((P2-current.pos).sqrMagnitude > 0.0001f)
        {
            if ((P - current.pos).sqrMagnitude < 1)
            {
                current.pos = P2;
            }
        }

        float Amt = Vector3.Dot(P - P1, P2 - P1) / (P2 - P1).sqrMagnitude;
        // Amt above 1 means P has passed the segment end; a squared distance under 0.5 also counts
        // as arrived.
        if (Amt > 1.0f || (P-P2).sqrMagnitude < 0.5f)
        {
            int index = current.index + 1;
            int next = index + 1;

            if (_loop)
            {
                index %= P1P2.Count;
                next %= P1P2.Count;
            }
            else
            {
                index = Mathf.Min(index, P1P2.Count - 1);
                next = Mathf.Min(next, P1P2.Count - 1);

                // With three points and no loop, advancing from index 1 gives index 2 and next 3
                // clamped to 2, so the last point returns with isAtEnd.
                if (next == index)
                {
                    return new WayPoint(P1P2[next], index, true);
                }
            }
            return new WayPoint(P1P2[next], index);
        }

        return current;
    }

    public static PatrolPath GetPathById(int id)
    {
        PatrolPath R = null;
        // The first active match found from the end wins; otherwise the inactive match closest to
        // the start of the list, or null.
        for (int i = allPaths.Count - 1; i >= 0; --i)
        {
            PatrolPath P = allPaths[i];
            if (P._pathId == id)
            {
                if (P.gameObject.activeInHierarchy)
                {
                    return allPaths[i];
                }
                else
                {
                    R = P;
                }
            }
        }

        return R;
    }

    public static PatrolPath GetPathByName(string name)
    {
        PatrolPath R = null;
        for (int i = allPaths.Count - 1; i >= 0; --i)
        {
            PatrolPath P = allPaths[i];
            if (P.name == name)
            {
                if (P.gameObject.activeInHierarchy)
                {
                    return allPaths[i];
                }
                else
                {
                    R = P;
                }
            }
        }

        return R;
    }
}
