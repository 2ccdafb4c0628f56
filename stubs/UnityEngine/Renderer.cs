// Part of the engine stand-in: renderers, which hold their materials and bounds and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        [SerializeField] Material[] _sharedMaterials = new Material[0];
        readonly List<Material> instances = new List<Material>();

        public Material sharedMaterial
        {
            get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
            set
            {
                if (_sharedMaterials.Length == 0) _sharedMaterials = new Material[1];
                _sharedMaterials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])_sharedMaterials.Clone(); }
            set { _sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        /// <summary>The first material, copied for this renderer alone the first time it is asked for.</summary>
        public Material material
        {
            get { return _sharedMaterials.Length > 0 ? Instance(0) : null; }
            set
            {
                sharedMaterial = value;
                if (value != null) instances.Add(value);
            }
        }

        Material Instance(int index)
        {
            Material m = _sharedMaterials[index];
            if (m == null || instances.Exists(x => ReferenceEquals(x, m))) return m;
            Material copy = new Material(m);
            copy.name = m.name + " (Instance)";
            _sharedMaterials[index] = copy;
            instances.Add(copy);
            return copy;
        }

        /// <summary>The world-space box around what this renderer would draw.</summary>
        public Bounds bounds
        {
            get
            {
                if (transform == null) return new Bounds();
                if (!TryLocalBounds(out Bounds local)) return new Bounds(transform.position, Vector3.zero);
                return BoundsMath.Transform(local, transform.localToWorldMatrix);
            }
        }

        internal virtual bool TryLocalBounds(out Bounds local)
        {
            local = new Bounds();
            return false;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool TryLocalBounds(out Bounds local)
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null)
            {
                local = filter.sharedMesh.bounds;
                return true;
            }
            TextMesh text = GetComponent<TextMesh>();
            if (text != null) return text.TryLocalBounds(out local);
            local = new Bounds();
            return false;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;

        /// <summary>
        /// These bounds are the mesh's own bounds carried through this renderer's transform.
        /// Unity's skinned bounds instead follow the root bone and the current pose.
        /// </summary>
        internal override bool TryLocalBounds(out Bounds local)
        {
            local = sharedMesh != null ? sharedMesh.bounds : new Bounds();
            return sharedMesh != null;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        internal override bool TryLocalBounds(out Bounds local)
        {
            local = sprite != null ? sprite.bounds : new Bounds();
            return sprite != null;
        }
    }

    internal static class BoundsMath
    {
        /// <summary>The axis-aligned box around a box moved by a matrix.</summary>
        internal static Bounds Transform(Bounds b, Matrix4x4 m)
        {
            Vector3 c = m.MultiplyPoint3x4(b.center);
            Vector3 e = b.extents;
            Vector3 extents = new Vector3(
                Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
            return new Bounds(c, extents * 2f);
        }
    }
}
