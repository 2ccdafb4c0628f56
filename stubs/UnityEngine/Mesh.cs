// Part of the engine stand-in: meshes (their arrays kept, bounds computed) and mesh filters.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object, ICopyable
    {
        Vector3[] _vertices = new Vector3[0];
        Vector3[] _normals = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        Vector2[] _uv2 = new Vector2[0];
        Color[] _colors = new Color[0];
        List<int[]> submeshes = new List<int[]> { new int[0] };

        public Bounds bounds;

        public Mesh() { }

        Object ICopyable.Copy()
        {
            Mesh m = new Mesh();
            m._vertices = _vertices; m._normals = _normals; m._uv = _uv; m._uv2 = _uv2; m._colors = _colors;
            m.submeshes = new List<int[]>(submeshes);
            m.bounds = bounds;
            return m;
        }

        static T[] Copy<T>(T[] a) { return a != null ? (T[])a.Clone() : new T[0]; }

        public Vector3[] vertices { get { return Copy(_vertices); } set { _vertices = Copy(value); } }

        public Vector3[] normals { get { return Copy(_normals); } set { _normals = Copy(value); } }

        public Vector2[] uv { get { return Copy(_uv); } set { _uv = Copy(value); } }

        public Vector2[] uv2 { get { return Copy(_uv2); } set { _uv2 = Copy(value); } }

        public Color[] colors { get { return Copy(_colors); } set { _colors = Copy(value); } }

        public Color32[] colors32
        {
            get { return System.Array.ConvertAll(_colors, c => (Color32)c); }
            set { _colors = value != null ? System.Array.ConvertAll(value, c => (Color)c) : new Color[0]; }
        }

        public int vertexCount { get { return _vertices.Length; } }

        public int subMeshCount
        {
            get { return submeshes.Count; }
            set
            {
                while (submeshes.Count > value) submeshes.RemoveAt(submeshes.Count - 1);
                while (submeshes.Count < value) submeshes.Add(new int[0]);
            }
        }

        /// <summary>All submeshes' triangles in one array; setting it leaves one submesh.</summary>
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] s in submeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                // Unity recalculates the bounds when triangles are assigned, but this stub leaves
                // bounds unchanged, both here and in SetTriangles.
                if (!IndicesValid(value)) return;
                submeshes = new List<int[]> { Copy(value) };
            }
        }

        public int[] GetTriangles(int submesh) { return Copy(submeshes[submesh]); }

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (!IndicesValid(triangles)) return;
            if (submesh >= submeshes.Count) subMeshCount = submesh + 1;
            submeshes[submesh] = Copy(triangles);
        }

        bool IndicesValid(int[] indices)
        {
            if (indices == null) return true;
            if (indices.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (int i in indices)
                if (i < 0 || i >= _vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return false;
                }
            return true;
        }

        public void Clear()
        {
            _vertices = new Vector3[0]; _normals = new Vector3[0]; _uv = new Vector2[0]; _uv2 = new Vector2[0]; _colors = new Color[0];
            submeshes = new List<int[]> { new int[0] };
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (Vector3 v in _vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>
        /// Empty in this stub, while Unity's Mesh.Optimize reorders triangles and vertices for
        /// better GPU cache use.
        /// </summary>
        public void Optimize() { }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh _sharedMesh;
        readonly List<Mesh> owned = new List<Mesh>();

        public Mesh sharedMesh { get { return _sharedMesh; } set { _sharedMesh = value; } }

        /// <summary>This filter's own mesh: the shared one is copied the first time it is asked for.</summary>
        public Mesh mesh
        {
            get
            {
                if (_sharedMesh == null) _sharedMesh = new Mesh();
                else if (!owned.Exists(x => ReferenceEquals(x, _sharedMesh)))
                {
                    Mesh copy = (Mesh)((ICopyable)_sharedMesh).Copy();
                    copy.name = _sharedMesh.name + " Instance";
                    _sharedMesh = copy;
                }
                if (!owned.Exists(x => ReferenceEquals(x, _sharedMesh))) owned.Add(_sharedMesh);
                return _sharedMesh;
            }
            set
            {
                _sharedMesh = value;
                if (value != null) owned.Add(value);
            }
        }
    }
}
