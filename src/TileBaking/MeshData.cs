/*
 * Captures a renderer's shared mesh, shared materials, world matrix and position so they can be
 * baked later. It then asks any IMeshCreator on the same object to release its mesh. The renderer
 * needs a MeshFilter beside it; otherwise reading sharedMesh throws.
 */
using UnityEngine;

namespace TileBaking
{
    public class MeshData
    {
        public Matrix4x4 transform;
        public Vector3 worldPos;
        public Material[] materials;
        public Mesh mesh;

        public MeshData(MeshRenderer r)
        {
            mesh = r.GetComponent<MeshFilter>().sharedMesh;
            materials = r.sharedMaterials;
            transform = r.transform.localToWorldMatrix;
            worldPos = r.transform.position;

            // The mesh reference is read above, before this release call.
            var releasable = GameObjectUtility.GetComponentInterface<IMeshCreator>(r.gameObject);

            if (releasable != null)
            {
                releasable.ReleaseMesh();
            }
        }
    }
}
