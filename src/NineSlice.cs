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

	/// <summary>
	/// Builds a 4x4 grid of 16 vertices. Rows and columns run outer edge, inner border line, inner
	/// border line, outer edge.
	/// </summary>
	private void SetupMesh()
	{
		if (this.mesh == null)
		{
			this.GetMesh();
		}
		Vector3[] array = new Vector3[16];
		Vector2[] array2 = new Vector2[16];
		// Size is clamped to at least the border so the inner lines never cross. With border 1 and
		// size 0.5, the width becomes 1 and both inner columns meet at the centre.
		float num = Mathf.Max(this._border.x, this._size.x);
		float num2 = Mathf.Max(this._border.y, this._size.y);
		// Inner line position in -1..1 space. Width 4 with border 1 gives 0.75, so the inner
		// columns sit at ±1.5 and each side strip is 0.5 wide; _border is the total over both
		// sides.
		float num3 = 1f - this._border.x / num;
		float num4 = 1f - this._border.y / num2;
		Vector3 vector = Vector3.right * num * 0.5f;
		Vector3 vector2 = Vector3.up * num2 * 0.5f;
		// Anchor shifts the centre by half the size per unit. With anchor (1,0) the left edge sits
		// on the origin.
		Vector3 vector3 = Vector3.right * num * this._anchor.x * 0.5f + Vector3.up * num2 * this._anchor.y * 0.5f;
		Vector4 vector4 = new Vector4(-1f, -num3, num3, 1f);
		Vector4 vector5 = new Vector4(-1f, -num4, num4, 1f);
		// _uvBorder is measured inward from each texture edge in 0..1 UV.
		Vector4 vector6 = new Vector4(0f, this._uvBorder.x, 1f - this._uvBorder.x, 1f);
		Vector4 vector7 = new Vector4(0f, this._uvBorder.y, 1f - this._uvBorder.y, 1f);
		for (int i = 0; i < 4; i++)
		{
			int num5 = i * 4;
			float num6 = vector5[i];
			for (int j = 0; j < 4; j++)
			{
				array[num5 + j] = vector3 + vector * vector4[j] + vector2 * num6;
				array2[num5 + j] = new Vector2(vector6[j], vector7[i]);
			}
		}
		// Triangles depend only on the vertex count, so they are built only when it differs.
		// Vertices are assigned first so indices up to 15 are in range.
		if (this.mesh.vertexCount != array.Length)
		{
			int[] array3 = new int[54];
			for (int k = 0; k < 3; k++)
			{
				for (int l = 0; l < 3; l++)
				{
					// 3x3 cells with 2 triangles each: 6 indices per cell, 18 per row, 54 in all.
					// num8 is the cell's lower-left vertex and +4 is the row above.
					int num7 = k * 18 + l * 6;
					int num8 = k * 4 + l;
					array3[num7] = num8;
					array3[num7 + 1] = num8 + 4;
					array3[num7 + 2] = num8 + 1;
					array3[num7 + 3] = num8 + 1;
					array3[num7 + 4] = num8 + 4;
					array3[num7 + 5] = num8 + 5;
				}
			}
			this.mesh.vertices = array;
			this.mesh.uv = array2;
			this.mesh.triangles = array3;
		}
		else
		{
			this.mesh.vertices = array;
			this.mesh.uv = array2;
		}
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
			this.Size = new Vector2(value.x / localScale.x, value.y / localScale.y);
		}
	}

	public Vector2 TrueScaledSize
	{
		get
		{
			Vector3 localScale = base.transform.localScale;
			// Uses the clamped size the mesh is actually built from, not the raw _size.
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
