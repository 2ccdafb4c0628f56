/*
 * Holds a serialized table of source meshes with their materials, plus a binary instance list, and
 * merges them into one baked mesh on its own GameObject. The instance data is a count followed by
 * records of a mesh index and a 3x4 transform. DoPrepareMesh reads it into a TileBaking.OutMesh,
 * which ApplyMesh then puts on the object. A reference builds itself in Awake unless a
 * TileMeshRefOwner ancestor lists it. Owners instead call PrepareForThreading on the main thread
 * and run the returned closure on a worker thread, using SortReferences and the material helpers
 * to order the build.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class TileMeshReference : MonoBehaviour
{
	[System.Serializable]
	public class MeshData
	{
		public Mesh mesh;
		public Material[] mats;
		public bool isValid;
		private TileBaking.OutMesh.InData preparedData = null;
		public TileBaking.OutMesh.InData PreparedData {
			get { return preparedData; }
		}

		/// <summary>
		/// isValid is set from whether the mesh exists. DoPrepareMesh prefers this prepared data
		/// and falls back to the raw mesh only when the prepared data is null.
		/// </summary>
		public void PrepareData()
		{
			preparedData = new TileBaking.OutMesh.InData(mesh);
			isValid = mesh != null;
		}

		public void AddUniqueMaterials(List<Material> list)
		{
			// Appends materials not yet in the list, walking backwards; the lookup is linear.
			for (int i = mats.Length - 1; i >= 0; i--) {
				Material m = mats[i];
				if(!list.Contains(m))
				{
					list.Add(m);
				}
			}
		}
	}

	[System.Serializable]
	public class MeshInst
	{
		public int i;
		public float[] d; 

		public MeshInst()
		{
		}

		/// <summary>
		/// Keeps the top three rows of T row by row, so the translation lands in d[3], d[7] and
		/// d[11]; Matrix rebuilds the fourth row as 0,0,0,1.
		/// </summary>
		public MeshInst(int i, Matrix4x4 T)
		{
			this.i = i;
			this.d = new float[12];
			d[0] = T.m00;
			d[1] = T.m01;
			d[2] = T.m02;
			d[3] = T.m03;
			d[4] = T.m10;
			d[5] = T.m11;
			d[6] = T.m12;
			d[7] = T.m13;
			d[8] = T.m20;
			d[9] = T.m21;
			d[10] = T.m22;
			d[11] = T.m23;
		}

		public Matrix4x4 Matrix
		{
			get
			{
				Matrix4x4 m3 = new Matrix4x4();
				m3.SetRow(0, new Vector4(d[0], d[1], d[2], d[3]));
				m3.SetRow(1, new Vector4(d[4], d[5], d[6], d[7]));
				m3.SetRow(2, new Vector4(d[8], d[9], d[10], d[11]));
				m3.SetRow(3, new Vector4(0,0,0,1));
				return m3;
			}
		}
	}

	[SerializeField]
	private MeshData[] _meshes;

	/// <summary>
	/// A 32-bit record count, then for each record a 16-bit mesh index and twelve floats for rows 0
	/// to 2. Two records take 4 + 2 * 50 = 104 bytes.
	/// </summary>
	[SerializeField]
	private byte[] _data;

	/// <summary>
	/// The baked mesh, taken from the MeshFilter in ApplyMesh and destroyed in OnDestroy.
	/// </summary>
	private Mesh mesh;

	[SerializeField]
	private Bounds _bounds = new Bounds();

	public static void SortReferences(TileMeshReference[] refs, Camera cam, Vector3 P, out List<TileMeshReference> prioRefs, out List<TileMeshReference> secRefs)
	{
		for (int i = 0; i < refs.Length; i++) {
			// Moves each stored bounds center by the object's position for the world-space frustum
			// test; the serialized field itself is changed.
			refs[i]._bounds.center += refs[i].transform.position;
		}
		UnityEngine.Plane[] planes = GeometryUtility.CalculateFrustumPlanes (cam);

		prioRefs = new List<TileMeshReference> ();
		secRefs = new List<TileMeshReference> ();
		for (int i = 0; i < refs.Length; i++) {
			// References touching the frustum keep their input order.
			if (GeometryUtility.TestPlanesAABB (planes, refs [i]._bounds))
				prioRefs.Add (refs [i]);
			else
				secRefs.Add (refs [i]);
		}

		// start with refs that are closer to camera
		secRefs.Sort(delegate(TileMeshReference a, TileMeshReference b) {
			float adists = (a._bounds.center - P).sqrMagnitude;
			float bdists = (b._bounds.center - P).sqrMagnitude;
			// Squared distances within 0.00001 of each other count as equal; otherwise a distance
			// of 4 sorts before 9.
			if(Mathf.Abs(adists - bdists) > 0.00001f)
				return adists < bdists ? -1 : 1;
			return 0;
		});
	}

	public static Material[] GetUniqueMaterials(TileMeshReference[] refs)
	{
		List<Material> list = new List<Material> ();
		for (int i = refs.Length - 1; i >= 0; i--) {
			MeshData[] ms = refs[i]._meshes;
			for (int j = ms.Length - 1; j >= 0; j--) {
				ms[j].AddUniqueMaterials(list);
			}
		}
		return list.ToArray ();
	}

	public static GameObject MakeDummyMatMesh(TileMeshReference[] allRefs)
	{
		if (allRefs.Length == 0)
			return null;

		Material[] mats = GetUniqueMaterials (allRefs);
		Mesh mesh = new Mesh ();
		mesh.vertices = new Vector3[]{Vector3.up, Vector3.one, Vector3.zero};
		mesh.normals = new Vector3[]{Vector3.up, Vector3.up, Vector3.up};
		mesh.uv = new Vector2[]{Vector2.up, Vector2.one, Vector2.zero};
		// Each material gets its own submesh reusing the same triangle, so the renderer holds
		// every material.
		mesh.subMeshCount = mats.Length;
		int[] tris = new int[]{ 2, 1, 0 };
		for (int i = 0; i < mats.Length; i++) {
			mesh.SetTriangles(tris, i);
		}
		GameObject obj = new GameObject ("DUMMYMESH");
		MeshFilter MF = obj.AddComponent<MeshFilter> ();
		MF.sharedMesh = mesh;
		MeshRenderer MR = obj.AddComponent<MeshRenderer> ();
		MR.sharedMaterials = mats;

		return obj;
	}

	public static void DestroyDummyMatMesh(GameObject obj)
	{
		if (obj == null)
			return;
		MeshFilter MF = obj.GetComponent<MeshFilter> ();
		// The mesh is destroyed separately, because destroying the object leaves a mesh it
		// references.
		UnityEngine.Object.DestroyImmediate (MF.sharedMesh);
		UnityEngine.Object.DestroyImmediate (obj);
	}

	public PrepareMeshFunc PrepareForThreading()
	{
		// A failing entry is logged and skipped, keeping whatever prepared data and isValid it had
		// before.
		for (int i = 0; i < _meshes.Length; i++) {
			try {
				_meshes[i].PrepareData();
			} catch(System.Exception ex) {
				Debug.Log("in " + this.name + ", " + i + ex.Message + "\n" + ex.StackTrace, this);
			}
		}

		// The arrays go into locals so that the closure does not touch the component itself.
		byte[] data = _data;
		MeshData[] meshes = _meshes;
		return ()=> {
			return DoPrepareMesh(data, meshes);
		};
	}

	private static TileBaking.OutMesh DoPrepareMesh(byte[] data, MeshData[] meshes)
	{
		TileBaking.OutMesh outMesh = new TileBaking.OutMesh (Matrix4x4.identity);
		Vector4 vec = new Vector4 (0, 0, 0, 1);
		using (MemoryStream stream = new MemoryStream (data)) {
			using (BinaryReader reader = new BinaryReader (stream)) {

				int num = reader.ReadInt32();
				while(num > 0)
				{
					num--;
					ushort midx = reader.ReadUInt16();
					Matrix4x4 T;
					T = new Matrix4x4();
					for (int i = 0; i < 3; i++) {
						for (int j = 0; j < 4; j++) {
							T[i,j] = reader.ReadSingle();
						}
					}
					T.SetRow(3, vec);

					// midx must be below the table length; an entry with neither prepared data nor
					// a valid mesh adds nothing.
					MeshData md = meshes[(int)midx];
					if(md.PreparedData != null)
					{
						outMesh.AddMesh(md.PreparedData, md.mats, T);
					}
					else if(md.isValid)
					{
						outMesh.AddMesh(md.mesh, md.mats, T);
					}
				}
			}
		}
		outMesh.FinalizeMesh ();
		return outMesh;
	}

	public delegate TileBaking.OutMesh PrepareMeshFunc();

	public void ApplyMesh(TileBaking.OutMesh outMesh)
	{
		outMesh.ApplyToObject (this.gameObject);
		MeshFilter MF = this.gameObject.GetComponent<MeshFilter> ();
		if (MF != null) {
			this.mesh = MF.sharedMesh;
		}
	}

	public void Apply()
	{
		// Builds synchronously on the calling thread without calling PrepareData. Prepared data is
		// used only if an earlier PrepareData left it; otherwise valid raw meshes are used.
		TileBaking.OutMesh outMesh = DoPrepareMesh (this._data, this._meshes);
		ApplyMesh (outMesh);
	}

	private bool HasOwner()
	{
		// The search starts at the parent, and the nearest ancestor owner decides; farther owners
		// are not consulted.
		Transform parent = transform.parent;
		while(parent != null)
		{
			TileMeshRefOwner owner = parent.GetComponent<TileMeshRefOwner>();
			if(owner != null)
			{
				return owner.OwnsRef(this);
			}
			parent = parent.parent;
		}
		return false;
	}

	private void Awake()
	{
		// References that an owner lists wait for its threaded build, while others build
		// themselves at once.
		if(!HasOwner())
		{
			Apply ();
		}
	}

	private void OnDestroy()
	{
		if(mesh != null)
			UnityEngine.Object.Destroy(mesh);
	}
}
