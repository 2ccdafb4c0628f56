using UnityEngine;


/// <summary>
/// A hackd version of quad mesh, this generates texture coordinates based
/// on the world space position of the quad's vertices
/// </summary>
[ExecuteInEditMode]
public class WorldTexCoordQuad : MonoBehaviour, IMeshCreator
{
	[SerializeField]
	private float _repX;
	[SerializeField]
	private float _repY;
	
	[SerializeField]
	private Vector3 _X = Vector3.right;
	
	[SerializeField]
	private Vector3 _Y = Vector3.forward;
	
	[SerializeField]
	private Vector3 _texX = Vector3.right;
	
	[SerializeField]
	private Vector3 _texY = Vector3.forward;
	
	[SerializeField]
	[HideInInspector]
	private Vector3 _lastPos = new Vector3();
	
	[SerializeField]
	private bool _ownsMesh = true;
	
	public void ReleaseMesh()
	{
		_ownsMesh = false;
	}
	
	private MeshFilter meshFilter;
	private MeshFilter MeshFilter {
		get {
			if(meshFilter == null)
			{
				meshFilter = gameObject.GetOrAddComponent<MeshFilter>();
			}
			return meshFilter;
		}
	}	
	
	/// <summary>
	/// Projects a world point onto the two texture axes. With texX=right, texY=forward, P=(2,0,3)
	/// gives (2,3); longer axes tile faster.
	/// </summary>
	private static Vector2 WorldToTex(Vector3 P, Vector3 X, Vector3 Y)
	{
		return new Vector2(Vector3.Dot(P, X), Vector3.Dot(P, Y));
	}
	
	
	/// <summary>
	/// Texture coordinates come from world positions, so they change whenever the transform moves.
	/// </summary>
	private void UpdateMesh()
	{
		
		Mesh M = MeshFilter.sharedMesh;
		// With no mesh on the filter, a four-vertex quad is built with normal Cross(_Y,_X) and
		// triangles (0,1,2) and (3,0,2).
		if(M == null)
		{
			M = new Mesh();
			// create a fresh mesh
			Vector3[] FreshVerts = new Vector3[4];
			Vector2[] FreshCoords = new Vector2[4];
			Vector3[] Normals = new Vector3[4];
			Vector3 N = Vector3.Cross(_Y, _X); 
			N.Normalize(); 
			Normals[0] = Normals[1] = Normals[2] = Normals[3] = N; 
			int[] Tris = new int[6];
			Tris[0] = 0; 
			Tris[1] = 1;
			Tris[2] = 2; 
			Tris[3] = 3;
			Tris[4] = 0;
			Tris[5] = 2;
			M.vertices = FreshVerts; 
			M.uv = FreshCoords;
			M.normals = Normals; 
			M.triangles = Tris; 
			M.RecalculateBounds(); 
			
			MeshFilter.sharedMesh = M; 
		}
		
		Vector3  H = _X * 0.5f;	
		Vector3  V = _Y * 0.5f;
		
		// Indices 0 to 3 are written into the existing arrays, so a mesh already on the filter
		// needs at least four vertices.
		Vector3[] Verts = M.vertices;
		Vector2[] Coords = M.uv; 
		
			
		Vector3 texX = _texX;
		Vector3 texY = _texY;
		
			
		// Corners sit at plus or minus half of _X and _Y. The defaults give (-0.5,0,-0.5),
		// (-0.5,0,0.5), (0.5,0,0.5) and (0.5,0,-0.5).
		Verts[0] = -(H + V);
		Verts[1] = -(H - V);
		Verts[2] = (H + V);
		Verts[3] = (H - V);
		for(int i=0;i<4;++i)
		{
			Vector3 P = transform.TransformPoint(Verts[i]);
			Vector2 W = WorldToTex(P, texX, texY);
			
			// Wraps into [0,_repX), e.g. 5.5 with _repX=2 becomes 1.5; zero or less leaves it
			// unwrapped.
			if(_repX > 0)
				W.x = Mathf.Repeat(W.x, _repX);
			if(_repY > 0)
				W.y = Mathf.Repeat(W.y, _repY);
			
			Coords[i] = W; 
			
		}
		
		M.vertices = Verts; 
		M.uv = Coords; 
		
		M.RecalculateBounds(); 
		
	}
	
	/// <summary>
	/// Builds the quad, and builds it again whenever it has moved.
	/// </summary>
	private void Update()
	{
		if(MeshFilter.sharedMesh == null || transform.position != _lastPos)
		{
			_lastPos = transform.position;
			UpdateMesh();
		}
	}
	
	public Vector3 LastPos {
		get { return _lastPos; }
	}	
}
