using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A blob surface built from balls in a unit cube. Each ball adds strength - subtract * d² (never
/// below zero) to the field, d being the distance to its centre in cube units; Render polygonizes
/// the field at _isoLevel on a grid, splitting each cell into six tetrahedra. The cube [0,1]
/// maps to the mesh's local [-1,1], so the owner places the mesh by its transform.
/// </summary>
public class MCMesh : MonoBehaviour
{
	[SerializeField]
	private int _gridSize = 16;
	[SerializeField]
	private float _isoLevel = 0.01f;

	private struct Ball
	{
		public Vector3 pos;
		public float strength;
		public float subtract;
	}

	private List<Ball> balls = new List<Ball>();
	private Mesh mesh;
	private float[] field;

	private List<Vector3> verts = new List<Vector3>();
	private List<Vector3> norms = new List<Vector3>();
	private List<int> tris = new List<int>();

	// The cell's corners by bit (x = 1, y = 2, z = 4), and its six tetrahedra around the 0-7 diagonal.
	private static readonly int[][] tets = new int[][]
	{
		new int[] { 0, 1, 3, 7 }, new int[] { 0, 3, 2, 7 }, new int[] { 0, 2, 6, 7 },
		new int[] { 0, 6, 4, 7 }, new int[] { 0, 4, 5, 7 }, new int[] { 0, 5, 1, 7 }
	};

	private Mesh Mesh
	{
		get
		{
			if (mesh == null)
			{
				mesh = new Mesh();
				mesh.name = "MCMesh";
				GameObjectUtility.GetOrAddComponent<MeshFilter>(gameObject).mesh = mesh;
			}
			return mesh;
		}
	}

	public void Reset()
	{
		balls.Clear();
	}

	public void AddBall(Vector3 pos, float strength, float subtract)
	{
		balls.Add(new Ball { pos = pos, strength = strength, subtract = subtract });
	}

	private float Sample(Vector3 p)
	{
		float sum = 0f;
		for (int i = balls.Count - 1; i >= 0; i--)
		{
			Ball b = balls[i];
			sum += Mathf.Max(0f, b.strength - b.subtract * (p - b.pos).sqrMagnitude);
		}
		return sum;
	}

	public void Render()
	{
		int n = Mathf.Max(1, _gridSize);
		int row = n + 1;
		if (field == null || field.Length != row * row * row)
			field = new float[row * row * row];
		float step = 1f / n;
		for (int z = 0; z <= n; z++)
			for (int y = 0; y <= n; y++)
				for (int x = 0; x <= n; x++)
					field[x + row * (y + row * z)] = Sample(new Vector3(x, y, z) * step);

		verts.Clear();
		norms.Clear();
		tris.Clear();
		Vector3[] cornerPos = new Vector3[8];
		float[] cornerVal = new float[8];
		for (int z = 0; z < n; z++)
			for (int y = 0; y < n; y++)
				for (int x = 0; x < n; x++)
				{
					for (int c = 0; c < 8; c++)
					{
						int cx = x + (c & 1), cy = y + ((c >> 1) & 1), cz = z + ((c >> 2) & 1);
						cornerPos[c] = new Vector3(cx, cy, cz) * step;
						cornerVal[c] = field[cx + row * (cy + row * cz)];
					}
					for (int t = 0; t < tets.Length; t++)
						PolygonizeTet(tets[t], cornerPos, cornerVal);
				}

		Mesh m = Mesh;
		m.Clear();
		m.vertices = verts.ToArray();
		m.normals = norms.ToArray();
		m.triangles = tris.ToArray();
		m.RecalculateBounds();
	}

	private void PolygonizeTet(int[] tet, Vector3[] pos, float[] val)
	{
		List<int> inside = new List<int>(4), outside = new List<int>(4);
		for (int i = 0; i < 4; i++)
		{
			if (val[tet[i]] > _isoLevel)
				inside.Add(tet[i]);
			else
				outside.Add(tet[i]);
		}
		if (inside.Count == 0 || outside.Count == 0)
			return;

		Vector3 inCenter = Vector3.zero, outCenter = Vector3.zero;
		foreach (int i in inside) inCenter += pos[i];
		foreach (int i in outside) outCenter += pos[i];
		Vector3 outward = outCenter / outside.Count - inCenter / inside.Count;

		if (inside.Count == 1 || outside.Count == 1)
		{
			// One corner cut off: one triangle across its three edges.
			int lone = inside.Count == 1 ? inside[0] : outside[0];
			List<int> rest = inside.Count == 1 ? outside : inside;
			AddTriangle(Cross(lone, rest[0], pos, val), Cross(lone, rest[1], pos, val), Cross(lone, rest[2], pos, val), outward);
		}
		else
		{
			// Two and two: a quad across the four edges between the pairs.
			Vector3 a = Cross(inside[0], outside[0], pos, val);
			Vector3 b = Cross(inside[0], outside[1], pos, val);
			Vector3 c = Cross(inside[1], outside[1], pos, val);
			Vector3 d = Cross(inside[1], outside[0], pos, val);
			AddTriangle(a, b, c, outward);
			AddTriangle(a, c, d, outward);
		}
	}

	private Vector3 Cross(int i0, int i1, Vector3[] pos, float[] val)
	{
		float d = val[i1] - val[i0];
		float t = Mathf.Abs(d) > 1e-6f ? (_isoLevel - val[i0]) / d : 0.5f;
		return Vector3.Lerp(pos[i0], pos[i1], t);
	}

	private void AddTriangle(Vector3 a, Vector3 b, Vector3 c, Vector3 outward)
	{
		Vector3 normal = Vector3.Cross(b - a, c - a);
		if (Vector3.Dot(normal, outward) < 0f)
		{
			Vector3 tmp = b;
			b = c;
			c = tmp;
			normal = -normal;
		}
		normal = normal.normalized;
		int start = verts.Count;
		verts.Add(a * 2f - Vector3.one);
		verts.Add(b * 2f - Vector3.one);
		verts.Add(c * 2f - Vector3.one);
		norms.Add(normal);
		norms.Add(normal);
		norms.Add(normal);
		tris.Add(start);
		tris.Add(start + 1);
		tris.Add(start + 2);
	}
}
