/*
 * Marks rectangles on the XZ plane and maps a world position to an integer cell key. Each
 * MeshSplitter covers _dx along X and _dy along Z, centred on its transform. GetMeshSplitters
 * gathers the splitters under a root into a MeshSplitterData, and GetHashPos then queries that
 * data. The data copies the positions when it is built, so a splitter that moves later is only
 * seen in a newly built MeshSplitterData.
 */
using UnityEngine;

public class MeshSplitter : MonoBehaviour
{
    [SerializeField]
    private float _dx = 15f;

    [SerializeField]
    private float _dy = 12f;

    public class MeshSplitterData
    {
        private Bounds[] bounds;

        /// <summary>
        /// Builds one rectangle per splitter. Example: a splitter at (10, 0, 20) with _dx 15 and
        /// _dy 12 gets min (2.5, 14), max (17.5, 26) and cell (10, 20).
        /// </summary>
        public MeshSplitterData(MeshSplitter[] splitters)
        {
            bounds = new Bounds[splitters.Length];

            for (int i = 0; i < splitters.Length; i++)
            {
                var cSplit = splitters[i];

                float halfX = cSplit._dx * 0.5f;
                float halfY = cSplit._dy * 0.5f;

                var P = cSplit.transform.position;

                Vector2 min = new Vector2(P.x - halfX, P.z - halfY);
                Vector2 max = new Vector2(P.x + halfX, P.z + halfY);

                // This Bounds is the nested struct below, not UnityEngine.Bounds, so min and max
                // hold X and Z.
                bounds[i] = new Bounds(min, max);
            }
        }

        /// <summary>
        /// Scans from the last rectangle down, so where rectangles overlap the later splitter's
        /// cell wins. Edges count as inside. With no match it returns false and sets x and y to 0.
        /// </summary>
        public bool GetHashPos(Vector3 P, out int x, out int y)
        {
            for (int i = bounds.Length - 1; i >= 0; i--)
            {
                var cBound = bounds[i];

                if (P.x >= cBound.min.x && P.x <= cBound.max.x &&
                    P.z >= cBound.min.y && P.z <= cBound.max.y)
                {
                    x = cBound.x;
                    y = cBound.y;
                    return true;
                }
            }

            x = y = 0;
            return false;
        }

        /// <summary>
        /// An XZ rectangle plus its cell key, which is the floored centre. A centre of -2.5 floors
        /// to -3, not -2.
        /// </summary>
        private struct Bounds
        {
            public Vector2 min;
            public Vector2 max;
            
            public int x;
            public int y;

            public Bounds(Vector2 min, Vector2 max)
            {
                this.min = min;
                this.max = max;

                Vector2 center = (min + max) * 0.5f;
                x = Mathf.FloorToInt(center.x);
                y = Mathf.FloorToInt(center.y);
            }
        }
    }

    /// <summary>
    /// Returns null when root is null or has no splitters. GetComponentsInChildren includes root
    /// itself and, by default, only active children.
    /// </summary>
    public static MeshSplitterData GetMeshSplitters(Transform root)
    {
        if (root != null)
        {
            var found = root.GetComponentsInChildren<MeshSplitter>();

            if (found != null && found.Length > 0)
            {
                return new MeshSplitterData(found);
            }
        }

        return null;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Vector3 center = transform.position;
        // The gizmo box is a fixed 2 units tall, since the rectangle has no height.
        Vector3 size = new Vector3(_dx, 2f, _dy);
        Gizmos.DrawWireCube(center, size);
    }
}
