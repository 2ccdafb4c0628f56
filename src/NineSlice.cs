/*
 * Builds a 4×4-vertex mesh of 3×3 cells, so the border strips keep their size while the middle
 * stretches to the requested size. The mesh is created in code and owned by this component, which
 * destroys it. Start adds a MeshFilter and a MeshRenderer if they are absent. Setting Size or
 * ScaledSize rebuilds positions and UVs at once; triangle indices are written only when the vertex
 * count changes. ExecuteInEditMode makes this run in the editor too.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class NineSlice : MonoBehaviour
{
	private void GetMesh()
	{
		MeshFilter meshFilter = base.GetComponent<MeshFilter>();
		if (meshFilter == null)
		{
			meshFilter = base.gameObject.AddComponent<MeshFilter>();
		}
		this.mesh = new Mesh();
		meshFilter.sharedMesh = this.mesh;
	}

	private void Start()
	{
		this.renderer = base.GetComponent<MeshRenderer>();
		if (this.renderer == null)
		{
			this.renderer = base.gameObject.AddComponent<MeshRenderer>();
		}
		// If Size was set before Start, SetupMesh has already created the mesh, and it is kept.
		if (this.mesh == null)
		{
			this.GetMesh();
			this.SetupMesh();
		}
	}

	private void OnDestroy()
	{
		if (this.mesh != null)
		{
			UnityEngine.Object.DestroyImmediate(this.mesh);
		}
	}

	private void SetupMesh()
	{
		if (this.mesh == null)
		{
			this.GetMesh();
		}
		Vector3[] vertices = new Vector3[16];
		Vector2[] uvs = new Vector2[16];
		// Clamping the size to at least the border keeps the inner lines from crossing. Example:
		// border.x 1 and size.x 4 give width 4 and innerX 0.75, so the columns sit at -2, -1.5,
		// 1.5 and 2 from the center. That leaves 0.5 at each edge: the border value is shared
		// between both sides.
		float width = Mathf.Max(this._border.x, this._size.x);
		float height = Mathf.Max(this._border.y, this._size.y);
		float innerX = 1f - this._border.x / width;
		float innerY = 1f - this._border.y / height;
		Vector3 halfRight = Vector3.right * width * 0.5f;
		Vector3 halfUp = Vector3.up * height * 0.5f;
		// Anchor moves the mesh by half its size per unit. With anchor.x 0 the mesh is centered on
		// the origin, with 1 the origin is its left edge, and with -1 it is its right edge.
		Vector3 center = Vector3.right * width * this._anchor.x * 0.5f + Vector3.up * height * this._anchor.y * 0.5f;
		Vector4 columnsX = new Vector4(-1f, -innerX, innerX, 1f);
		Vector4 rowsY = new Vector4(-1f, -innerY, innerY, 1f);
		// UV borders are fractions of the texture, cut in from each side.
		Vector4 uvColumns = new Vector4(0f, this._uvBorder.x, 1f - this._uvBorder.x, 1f);
		Vector4 uvRows = new Vector4(0f, this._uvBorder.y, 1f - this._uvBorder.y, 1f);
		for (int i = 0; i < 4; i++)
		{
			int rowStart = i * 4;
			float rowY = rowsY[i];
			for (int j = 0; j < 4; j++)
			{
				vertices[rowStart + j] = center + halfRight * columnsX[j] + halfUp * rowY;
				uvs[rowStart + j] = new Vector2(uvColumns[j], uvRows[i]);
			}
		}
		// Triangles are written only for a new mesh or one with a different vertex count;
		// otherwise only the positions and UVs change.
		if (this.mesh.vertexCount != vertices.Length)
		{
			int[] triangles = new int[54];
			for (int k = 0; k < 3; k++)
			{
				for (int l = 0; l < 3; l++)
				{
					// 3x3 cells with 2 triangles each: 6 indices per cell, 18 per row, 54 in all.
					// corner is the cell's lower-left vertex and +4 is the row above.
					int cellIndex = k * 18 + l * 6;
					int corner = k * 4 + l;
					triangles[cellIndex] = corner;
					triangles[cellIndex + 1] = corner + 4;
					triangles[cellIndex + 2] = corner + 1;
					triangles[cellIndex + 3] = corner + 1;
					triangles[cellIndex + 4] = corner + 4;
					triangles[cellIndex + 5] = corner + 5;
				}
			}
			this.mesh.vertices = vertices;
			this.mesh.uv = uvs;
			this.mesh.triangles = triangles;
		}
		else
		{
			this.mesh.vertices = vertices;
			this.mesh.uv = uvs;
		}
		// Keeps the renderer bounds, which Bounds reads, in step with the new vertices.
		this.mesh.RecalculateBounds();
	}

	public Vector2 Size
	{
		get
		{
			return this._size;
		}
		set
		{
			this._size = value;
			this.SetupMesh();
		}
	}

	public Vector2 ScaledSize
	{
		get
		{
			Vector3 localScale = base.transform.localScale;
			return new Vector2(this._size.x * localScale.x, this._size.y * localScale.y);
		}
		set
		{
			Vector3 localScale = base.transform.localScale;
			// Turns a size in parent space into local size by dividing by the transform's local
			// scale.
			this.Size = new Vector2(value.x / localScale.x, value.y / localScale.y);
		}
	}

	/// <summary>
	/// Unlike ScaledSize, this includes the clamp to the border. The Vector3 is returned as a
	/// Vector2, so z is dropped.
	/// </summary>
	public Vector2 TrueScaledSize
	{
		get
		{
			Vector3 localScale = base.transform.localScale;
			localScale.x = Mathf.Max(this._border.x, this._size.x) * localScale.x;
			localScale.y = Mathf.Max(this._border.y, this._size.y) * localScale.y;
			return localScale;
		}
	}

	public Vector3 Bounds
	{
		get
		{
			if (this.renderer == null)
			{
				this.renderer = base.GetComponent<MeshRenderer>();
			}
			return this.renderer.bounds.size;
		}
	}

	private Mesh mesh;

	private MeshRenderer renderer;

	[SerializeField]
	private Vector2 _border = Vector2.zero;

	[SerializeField]
	private Vector2 _uvBorder = Vector2.zero;

	[SerializeField]
	private Vector2 _size = Vector2.one;

	[SerializeField]
	private Vector2 _anchor = Vector2.zero;
}
