/*
 * Collects triangles into parallel vertex lists of positions, normals, UVs, colors and indices,
 * and writes them to a mesh on this object's MeshFilter on Flush. Callers clear, add shapes,
 * flush, then optionally recalculate bounds; ApplyCoords pushes only UVs, for edits made through
 * the list from GetRawCoords. The mesh is created lazily or adopted from the filter, and _ownsMesh
 * decides whether OnDestroy destroys it, so ReleaseMesh hands the mesh off to outlive this
 * component.
 */
using UnityEngine;

public class VertListMesh : MonoBehaviour, IMeshCreator
{
	[SerializeField]
	private bool _reuseMesh;
	[SerializeField]
	private bool _ownsMesh;
	
	public bool ReuseMesh { 
		get { return _reuseMesh; }
		set { _reuseMesh = value; }
	}
	public void ReleaseMesh()
	{
		// After this, OnDestroy leaves the mesh alive, though the Mesh getter sets the flag again
		// if it later has to create a new mesh.
		_ownsMesh = false;
	}
	
	private MeshFilter meshFilter;
	private MeshFilter Filter {
		get {
			if(meshFilter == null)
			{
				meshFilter = gameObject.GetOrAddComponent<MeshFilter>();
			}
			return meshFilter;
		}
	}
	
	private Mesh savedMesh;
	/// <summary>
	/// With _reuseMesh the filter's existing mesh is adopted. A new mesh is created only when none
	/// was adopted, and _ownsMesh is set whenever a new mesh is created.
	/// </summary>
	private Mesh Mesh {
		get {
			if(savedMesh == null)
			{
				if(_reuseMesh)
				{
					savedMesh = Filter.sharedMesh; 
				}
				if(savedMesh == null)
				{
					savedMesh = new Mesh();
					_ownsMesh = true;
				}
				// Needed for a freshly made mesh; an adopted one is just assigned back to the same
				// filter.
				Filter.sharedMesh = savedMesh;
			}
			return savedMesh; 
		}
	}
	/// <summary>
	/// A mesh fetched through Mesh, or otherwise the filter's mesh, is destroyed
	/// only when _ownsMesh is set.
	/// </summary>
	void OnDestroy()
	{
		if(savedMesh != null && _ownsMesh)
		{
			DestroyImmediate(savedMesh);
		}
		else if(_ownsMesh)
		{
			// With no mesh fetched yet, ownership is applied to whatever mesh the filter currently
			// holds.
			DestroyImmediate(Filter.sharedMesh);
		}
	}	
	
	BetterList<Vector3> posList = new BetterList<Vector3>();
	BetterList<Vector3> normList = new BetterList<Vector3>();
	BetterList<Vector2> coordList = new BetterList<Vector2>();
	BetterList<Color32> colorList = new BetterList<Color32>();
	BetterList<int> triList = new BetterList<int>(); 
	/// <summary>
	/// Every added vertex gets opaque white, so colorList always has as many entries as posList.
	/// </summary>
	private static Color32 DefColor = new Color32(255, 255, 255, 255);
	
	public void Clear()
	{
		posList.Clear(); 
		normList.Clear(); 
		coordList.Clear();
		colorList.Clear(); 
		triList.Clear();
	}
	
	public BetterList<Vector2> GetRawCoords()
	{
		// Returns the list field itself, so edits go straight into the data that ApplyCoords and
		// Flush write.
		return coordList; 
	}	
	public void ApplyCoords()
	{
		Mesh M = Mesh; 
		// Only the UV channel is replaced, so the coordinate count must match the mesh's current
		// vertex count.
		M.uv = coordList.FullArray(); 
	}
	
	public void AddTriangle(Vector3 A, Vector3 B, Vector3 C, 
				Vector3 NA, Vector3 NB, Vector3 NC)
	{
		// Indices are offset by the current vertex count, so each triangle uses its own three new
		// vertices and none are shared.
		int index = posList.Count;
		posList.Add(A); 
		posList.Add(B); 
		posList.Add(C); 
		normList.Add(NA); 
		normList.Add(NB); 
		normList.Add(NC); 
		colorList.Add(DefColor); 
		colorList.Add(DefColor); 
		colorList.Add(DefColor); 
		triList.Add(index); 
		triList.Add(index+1); 
		triList.Add(index+2); 
	}
	
	/// <summary>
	/// This overload adds no normals, so after it Flush skips normals unless every vertex has one.
	/// </summary>
	public void AddTriangle(Vector3 A, Vector3 B, Vector3 C, 
				Vector2 TA, Vector2 TB, Vector2 TC)
	{
		int index = posList.Count;
		posList.Add(A); 
		posList.Add(B); 
		posList.Add(C); 
		// The normal-taking overloads add no UVs, so mixing overloads leaves the counts unequal
		// and Flush then skips the shorter channel.
		coordList.Add(TA); 
		coordList.Add(TB); 
		coordList.Add(TC); 
		colorList.Add(DefColor); 
		colorList.Add(DefColor); 
		colorList.Add(DefColor); 
		triList.Add(index); 
		triList.Add(index+1); 
		triList.Add(index+2); 
	}
	
	public void AddQuad(Vector3 A, Vector3 B, Vector3 C, Vector3 D,
				Vector2 TA, Vector2 TB, Vector2 TC, Vector2 TD)
	{
		int index = posList.Count;
		posList.Add(A); 
		posList.Add(B); 
		posList.Add(C); 
		posList.Add(D);
		coordList.Add(TA); 
		coordList.Add(TB); 
		coordList.Add(TC); 
		coordList.Add(TD);
		colorList.Add(DefColor); 
		colorList.Add(DefColor); 
		colorList.Add(DefColor); 
		colorList.Add(DefColor); 
		// The quad is split into (A,B,C) and (C,B,D), so A and D are opposite corners; at index 4
		// this gives 4,5,6 and 6,5,7.
		triList.Add(index); 
		triList.Add(index+1); 
		triList.Add(index+2); 
		triList.Add(index+2); 
		triList.Add(index+1); 
		triList.Add(index+3); 
	}
	
	public void AddQuad(Vector3 A, Vector3 B, Vector3 C, Vector3 D,
				Vector3 NA, Vector3 NB, Vector3 NC, Vector3 ND,
				Vector2 TA, Vector2 TB, Vector2 TC, Vector2 TD)
	{
		int index = posList.Count;
		posList.Add(A); 
		posList.Add(B); 
		posList.Add(C); 
		posList.Add(D);
		coordList.Add(TA); 
		coordList.Add(TB); 
		coordList.Add(TC); 
		coordList.Add(TD);
		normList.Add(NA); 
		normList.Add(NB); 
		normList.Add(NC); 
		normList.Add(ND);
		colorList.Add(DefColor); 
		colorList.Add(DefColor); 
		colorList.Add(DefColor); 
		colorList.Add(DefColor); 
		triList.Add(index); 
		triList.Add(index+1); 
		triList.Add(index+2); 
		triList.Add(index+2); 
		triList.Add(index+1); 
		triList.Add(index+3); 
	}	
	
	public void AddTriangles(Vector3[] posArray, Vector3[] normalArray, int vertCount)
	{
		int index = posList.Count;
		// Vertices are taken in groups of three, e.g. vertCount 6 reads entries 0..5 as two
		// triangles, with indices offset by the list's prior count.
		for(int i=0;i<vertCount;i+=3)
		{
			int A = i;
			int B = A+1;
			int C = A+2;
			posList.Add(posArray[A]);
			posList.Add(posArray[B]);
			posList.Add(posArray[C]);
			normList.Add(normalArray[A]);
			normList.Add(normalArray[B]);
			normList.Add(normalArray[C]);
			colorList.Add(DefColor);
			colorList.Add(DefColor);
			colorList.Add(DefColor);
			triList.Add(index+A);
			triList.Add(index+B);
			triList.Add(index+C);
		}
	}	 
	
	private int[] savedTris;
	public void Flush()
	{
		Mesh M = Mesh;
		
		// The index array is reallocated and the mesh cleared only when the triangle count
		// changes; otherwise the saved array is overwritten in place, so no new array is made each
		// flush.
		if(savedTris == null || savedTris.Length != triList.Count)
		{
			// Clearing first drops the old triangles, so a smaller vertex array can be set without
			// old indices pointing past it.
			M.Clear();
			savedTris = triList.ToArray();
		}
		else
		{
			triList.CopyTo(savedTris);
		}
		
		M.vertices = posList.FullArray(); 
		M.colors32 = colorList.FullArray(); 
		// Normals and UVs are optional and written only when their count equals the position
		// count; otherwise the mesh keeps what it had, or nothing after a clear.
		if(normList.Count == posList.Count)
			M.normals = normList.FullArray();		
		if(coordList.Count == posList.Count)
			M.uv = coordList.FullArray();		

		// Triangles are set last, once the vertices they index are in place.
		M.triangles = savedTris;
	}
	
	public void RecalcBounds()
	{
		Mesh M = Mesh;		
		// Flush does not recompute bounds, so call this after Flush when the shape's extent
		// changes.
		M.RecalculateBounds();		
	} 

}
