/*
 * Merges many meshes into one combined mesh for tile baking. AddMesh moves each mesh's vertices
 * and normals into the output space and appends its attributes. It gathers triangles into one
 * submesh per distinct material, shifting indices past the vertices already added. FinalizeMesh
 * freezes the growing lists into arrays. ApplyToObject or Create then builds a Unity Mesh with a
 * MeshRenderer, using either the frozen arrays or the live lists.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TileBaking
{
    public class OutMesh
    {
        /// <summary>
        /// Mesh.vertices and the other attribute properties return new arrays, so these are
        /// detached from the source mesh. A mesh reporting zero submeshes is taken as one submesh
        /// holding its whole triangle list.
        /// </summary>
        public class InData
        {
            public int vertCount;
            public Vector3[] verts;
            public Vector2[] uv;
            public Vector2[] uv2;
            public Vector3[] normals;
            public Color[] colors;
            public List<int[]> submeshes;

            /// <summary>
            /// AddMesh transforms the copy, so the same InData stays untransformed and can be added
            /// again under another matrix.
            /// </summary>
            public static T[] CopyArray<T>(T[] input)
            {
                var outArray = new T[input.Length];
                System.Array.Copy(input, 0, outArray, 0, input.Length);
                return outArray;
            }

            public InData(Mesh mesh)
            {
                vertCount = mesh.vertexCount;
                verts = mesh.vertices;
                normals = mesh.normals;
                uv = mesh.uv;
                uv2 = mesh.uv2;
                colors = mesh.colors;

                submeshes = new List<int[]>(mesh.subMeshCount);

                if (mesh.subMeshCount == 0)
                {
                    submeshes.Add(mesh.triangles);
                }
                else
                {
                    for (int i = 0; i < mesh.subMeshCount; i++)
                    {
                        submeshes.Add(mesh.GetTriangles(i));
                    }
                }

            }
        }


        /// <summary>
        /// verts, coords and normals always gain one entry per added vertex. coords2 and colors
        /// stay null until some mesh brings them, and are then kept the same length. materials[i]
        /// owns the triangles in submeshes[i].
        /// </summary>
        public List<Vector3> verts = new List<Vector3>();
        public List<Vector2> coords = new List<Vector2>();
        public List<Vector2> coords2;
        public List<Vector3> normals = new List<Vector3>();
        public List<Color> colors;

        public List<Material> materials = new List<Material>();
        public List<List<int>> submeshes = new List<List<int>>();

        /// <summary>
        /// Keeps the total below the 65,536 vertices that 16-bit mesh indices can address.
        /// </summary>
        public static readonly int MaxVerts = 65000;

        private Vector3[] finVerts;
        private Vector2[] finCoords;
        private Vector2[] finCoords2;
        private Vector3[] finNormals;
        private Color[] finColors;
        private List<int[]> finSubmeshes;

        /// <summary>
        /// Starts at the first vertex of the first mesh added and grows to take in every vertex
        /// that follows.
        /// </summary>
        private Bounds finBounds;

        /// <summary>
        /// Put in front of each MeshData's world matrix (localMat * transform), mapping world space
        /// into the output's space.
        /// </summary>
        private Matrix4x4 localMat;

        public OutMesh(Matrix4x4 localMat)
        {
            this.localMat = localMat;
        }

        /// <summary>
        /// Materials are matched by instance ID with a linear search. A new material appends a
        /// matching empty triangle list, keeping the two lists paired.
        /// </summary>
        private List<int> GetSubmeshForMaterial(Material mat)
        {
            for (int i = 0; i < materials.Count; i++)
            {
                if (materials[i].GetInstanceID() == mat.GetInstanceID())
                {
                    return submeshes[i];
                }
            }

            materials.Add(mat);
            var newList = new List<int>();
            submeshes.Add(newList);
            return newList;
        }

        /// <summary>
        /// Example: with 100 vertices already present, an incoming triangle (0, 1, 2) is stored as
        /// (100, 101, 102).
        /// </summary>
        private static void AddOffsetRange(List<int> tris, int[] inTris, int offset)
        {
            for (int i = 0; i < inTris.Length; i++)
            {
                tris.Add(inTris[i] + offset);
            }
        }

        /// <summary>
        /// Gives size copies of value, used to fill in attributes for vertices added before the
        /// attribute first appeared; size 0 gives an empty list.
        /// </summary>
        private static List<T> MakeList<T>(int size, T value = default(T))
        {
            var list = new List<T>();

            for (int i = size; i > 0; i--)
            {
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// When the mesh would push the total past MaxVerts, it returns false before changing
        /// anything. For example, 64,000 existing vertices plus 1,500 gives 65,500, which is
        /// refused.
        /// </summary>
        public bool AddMesh(InData mesh, Material[] materials, Matrix4x4 M)
        {
            if (verts.Count + mesh.vertCount > MaxVerts)
            {
                return false;
            }

            var iVerts = InData.CopyArray(mesh.verts);

            if (verts.Count == 0)
            {
                finBounds = new Bounds(M.MultiplyPoint3x4(iVerts[0]), Vector3.zero);
            }

            var iNormals = InData.CopyArray(mesh.normals);

            // Missing or mismatched normals become zero vectors. A zero vector stays zero after
            // normalizing.
            if (iNormals.Length != iVerts.Length)
            {
                iNormals = new Vector3[iVerts.Length];
            }

            for (int i = 0; i < iVerts.Length; i++)
            {
                iVerts[i] = M.MultiplyPoint3x4(iVerts[i]);
                // MultiplyVector uses only the matrix's linear part, so translation does not move
                // normals.
                iNormals[i] = M.MultiplyVector(iNormals[i]).normalized;

                finBounds.Encapsulate(iVerts[i]);
            }

            // The vertex count before appending; it is the index offset for this mesh's triangles
            // and the backfill length below.
            int vertCount = verts.Count;

            verts.AddRange(iVerts);
            normals.AddRange(iNormals);


            //uvs, uv2, and colors
            var iCoord = mesh.uv;

            // Missing UVs are filled with zeros so coords stays aligned with verts.
            if (iCoord.Length != iVerts.Length)
            {
                iCoord = new Vector2[iVerts.Length];
            }

            coords.AddRange(iCoord);


            var iCoord2 = mesh.uv2;

            // Example: after two 10-vertex meshes without uv2, a mesh with uv2 yields 20 zero
            // entries followed by its 10 values. Later meshes without uv2 are padded with zeros.
            if (iCoord2.Length > 0)
            {
                if (coords2 == null)
                {
                    coords2 = MakeList(vertCount, Vector2.zero);
                }

                if (iCoord2.Length != iVerts.Length)
                {
                    iCoord2 = new Vector2[iVerts.Length];
                }


                coords2.AddRange(iCoord2);
            }
            else if (coords2 != null)
            {
                coords2.AddRange(new Vector2[iVerts.Length]);
            }




            // Earlier vertices are filled with Color.black, which has alpha 1. Later meshes
            // without colors, and mismatched color arrays, get default Color, which is zero in
            // every channel including alpha.
            var iColors = mesh.colors;

            if (iColors.Length > 0)
            {
                if (colors == null)
                {
                    colors = MakeList(vertCount, Color.black);
                }

                if (iColors.Length != iVerts.Length)
                {
                    iColors = new Color[iVerts.Length];
                }


                colors.AddRange(iColors);
            }
            else if (colors != null)
            {
                colors.AddRange(new Color[iVerts.Length]);
            }



            // Submesh i uses materials[i], or materials[0] when there are more submeshes than
            // materials. Submeshes that share a material end up in one output submesh.
            for (int i = 0; i < mesh.submeshes.Count; i++)
            {
                Material mat;

                if (i >= materials.Length)
                {
                    mat = materials[0];
                }
                else
                {
                    mat = materials[i];
                }

                var tris = mesh.submeshes[i];
                var triList = GetSubmeshForMaterial(mat);

                AddOffsetRange(triList, tris, vertCount);
            }

            return true;
        }

        /// <summary>
        /// The cap is checked here as well, so a mesh that cannot fit is refused before InData
        /// copies all of its arrays.
        /// </summary>
        public bool AddMesh(Mesh mesh, Material[] materials, Matrix4x4 M)
        {
            if (verts.Count + mesh.vertexCount > MaxVerts)
            {
                return false;
            }

            return AddMesh(new InData(mesh), materials, M);
        }

        public bool AddMesh(MeshData mesh)
        {
            if (verts.Count + mesh.mesh.vertexCount > MaxVerts)
            {
                return false;
            }

            // A vertex is moved to world space by the MeshData's matrix, then by localMat.
            var M = localMat * mesh.transform;

            return AddMesh(mesh.mesh, mesh.materials, M);
        }

        /// <summary>
        /// Moves the lists into arrays and nulls them, so a second call does nothing. AddMesh must
        /// not run afterwards, since the lists are gone. The materials list is kept for
        /// ApplyToObject.
        /// </summary>
        public void FinalizeMesh()
        {
            if (verts != null)
            {
                finVerts = verts.ToArray();
                finCoords = coords.ToArray();

                if (coords2 != null)
                {
                    finCoords2 = coords2.ToArray();
                }

                finNormals = normals.ToArray();

                if (colors != null)
                {
                    finColors = colors.ToArray();
                }

                finSubmeshes = new List<int[]>(submeshes.Count);

                for (int i = 0; i < submeshes.Count; i++)
                {
                    finSubmeshes.Add(submeshes[i].ToArray());
                }

                verts = null;
                coords = null;
                coords2 = null;
                normals = null;
                colors = null;
                submeshes = null;
            }
        }

        /// <summary>
        /// Uses the frozen arrays once FinalizeMesh has run, and otherwise copies the live lists.
        /// Vertices are assigned before SetTriangles, because Unity rejects indices past the
        /// current vertex count. The bounds are set from finBounds rather than recalculated.
        /// </summary>
        public void ApplyToObject(GameObject obj)
        {
            var filter = obj.AddComponent<MeshFilter>();
            var rend = obj.AddComponent<MeshRenderer>();

            var mesh = new Mesh();

            if (verts == null)
            {
                mesh.vertices = finVerts;
                mesh.uv = finCoords;

                if (finCoords2 != null)
                {
                    mesh.uv2 = finCoords2;
                }

                mesh.normals = finNormals;

                if (finColors != null)
                {
                    mesh.colors = finColors;
                }

                mesh.subMeshCount = finSubmeshes.Count;

                for (int i = 0; i < finSubmeshes.Count; i++)
                {
                    mesh.SetTriangles(finSubmeshes[i], i);
                }
            }
            else
            {
                mesh.vertices = verts.ToArray();
                mesh.uv = coords.ToArray();

                if (coords2 != null)
                {
                    mesh.uv2 = coords2.ToArray();
                }

                mesh.normals = normals.ToArray();

                if (colors != null)
                {
                    mesh.colors = colors.ToArray();
                }

                mesh.subMeshCount = submeshes.Count;

                for (int i = 0; i < submeshes.Count; i++)
                {
                    mesh.SetTriangles(submeshes[i].ToArray(), i);
                }
            }

            mesh.bounds = finBounds;
            mesh.Optimize();

            filter.sharedMesh = mesh;
            // The material order matches the submesh order, because each material was added
            // together with its triangle list.
            rend.sharedMaterials = materials.ToArray();
        }

        /// <summary>
        /// The parent is set first, so P is applied as a world position under that parent.
        /// </summary>
        public GameObject Create(string name, Transform parent, Vector3 P, int layer)
        {
            var newObj = new GameObject(name);

            newObj.layer = layer;

            var trans = newObj.transform;
            trans.parent = parent;
            trans.position = P;

            ApplyToObject(newObj);

            return newObj;
        }
    }
}
