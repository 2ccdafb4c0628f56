/*
 * Tests level mesh building and tile brushes against the engine. Baked tile placements are merged
 * into one mesh, either at once on activation or through an owner that bakes on worker threads
 * across engine steps, and a bake over truncated placement data must still clean up. Quad,
 * Placements and Tiles build a reference component with one two-submesh mesh and two placements,
 * and CheckBaked traces where the copies must land. Further tests check tile priority and
 * neighbour matching for a brush, and the shapes and coordinates made by a cylinder generator, a
 * world-UV quad and a mesh splitter.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class MeshTests
{
	/// <summary>A unit quad in the XZ plane with one triangle in each of two submeshes.</summary>
	static Mesh Quad()
	{
		Mesh m = new Mesh();
		m.vertices = new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 1), new Vector3(1, 0, 0) };
		m.normals = new[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
		m.uv = new[] { Vector2.zero, Vector2.up, Vector2.one, Vector2.right };
		// The submesh count goes up to 2 before the second SetTriangles call, since setting
		// triangles for submesh 1 while the mesh still has one submesh would fail.
		m.subMeshCount = 2;
		m.SetTriangles(new[] { 0, 1, 2 }, 0);
		m.SetTriangles(new[] { 0, 2, 3 }, 1);
		return m;
	}

	/// <summary>Baked placements as the level editor writes them: a count, then a mesh index and three matrix rows each.</summary>
	static byte[] Placements(params Matrix4x4[] ms)
	{
		MemoryStream stream = new MemoryStream();
		BinaryWriter w = new BinaryWriter(stream);
		// The stream holds a 4-byte count, then 50 bytes per placement: a 2-byte mesh index and
		// twelve 4-byte floats. Two placements give 4 + 2 * 50 = 104 bytes.
		w.Write(ms.Length);
		foreach (Matrix4x4 m in ms)
		{
			// Mesh index 0 points at the only entry Tiles stores in _meshes.
			w.Write((ushort)0);
			// Only rows 0 to 2 are written, because the fourth row of an affine transform is
			// always (0, 0, 0, 1).
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 4; j++) w.Write(m[i, j]);
		}
		return stream.ToArray();
	}

	static TileMeshReference Tiles(string name, Transform parent, Material a, Material b)
	{
		GameObject go = new GameObject(name);
		// The object is made inactive before the component is added, so the component's startup
		// waits until the test has set _meshes and _data and turns the object on.
		go.SetActive(false);
		if (parent != null) go.transform.SetParent(parent, false);
		TileMeshReference r = go.AddComponent<TileMeshReference>();
		TestScene.Set(r, "_meshes", new[] { new TileMeshReference.MeshData { mesh = Quad(), mats = new[] { a, b }, isValid = true } });
		TestScene.Set(r, "_data", Placements(Matrix4x4.identity,
			Matrix4x4.TRS(new Vector3(2, 0, 0), Quaternion.Euler(0, 90, 0), Vector3.one)));
		return r;
	}

	static void CheckBaked(Mesh mesh, MeshRenderer renderer, Material a, Material b)
	{
		Assert.Equal(8, mesh.vertexCount);
		Vector3[] v = mesh.vertices;
		Fx.Near(new Vector3(1, 0, 1), v[2]);
		// The second placement is turned a quarter and moved 2 along x.
		Fx.Near(new Vector3(2, 0, 0), v[4]);
		// The quarter turn about y maps (x, y, z) to (z, y, -x). Vertex 1 at (0, 0, 1) becomes (1,
		// 0, 0), plus the offset gives (3, 0, 0). Vertex 2 at (1, 0, 1) gives (3, 0, -1).
		Fx.Near(new Vector3(3, 0, 0), v[5]);
		Fx.Near(new Vector3(3, 0, -1), v[6]);
		Assert.Equal(2, mesh.subMeshCount);
		// Each submesh keeps its triangle from the first copy and adds the same triangle from the
		// second copy, shifted by that copy's 4 vertices. The materials stay one per submesh, in
		// order.
		Assert.Equal(new[] { 0, 1, 2, 4, 5, 6 }, mesh.GetTriangles(0));
		Assert.Equal(new[] { 0, 2, 3, 4, 6, 7 }, mesh.GetTriangles(1));
		Assert.Equal(new[] { a, b }, renderer.sharedMaterials);
	}

	[Fact]
	public void BakedTilesBuildOneMeshOfTheirPlacedCopiesWithASubmeshPerMaterial()
	{
		TestScene.Fresh();
		Material a = new Material((Shader)null) { name = "Grass" }, b = new Material((Shader)null) { name = "Dirt" };
		TileMeshReference alone = Tiles("Alone", null, a, b);
		alone.gameObject.SetActive(true);
		// A reference without an owner has already built its mesh when activation returns, without
		// any engine step.
		CheckBaked(alone.GetComponent<MeshFilter>().sharedMesh, alone.GetComponent<MeshRenderer>(), a, b);

		// Owned references wait for their owner, which bakes them on worker threads and applies them over frames.
		new GameObject("Main Camera").AddComponent<Camera>();
		GameObject level = new GameObject("Level");
		level.SetActive(false);
		TileMeshRefOwner owner = level.AddComponent<TileMeshRefOwner>();
		TileMeshReference owned = Tiles("Owned", level.transform, a, b);
		owned.gameObject.SetActive(true);
		owner.AddReferences(new System.Collections.Generic.List<TileMeshReference> { owned });
		level.SetActive(true);
		// Just after activation, the owned reference has no mesh yet.
		Assert.Null(owned.GetComponent<MeshFilter>());
		// Up to 200 one-millisecond sleeps and engine steps give the worker threads time and let
		// the owner apply the result. The loop ends as soon as a MeshFilter appears.
		for (int i = 0; i < 200 && owned.GetComponent<MeshFilter>() == null; i++)
		{
			System.Threading.Thread.Sleep(1);
			Engine.Step();
		}
		CheckBaked(owned.GetComponent<MeshFilter>().sharedMesh, owned.GetComponent<MeshRenderer>(), a, b);
		// The stand-in mesh that kept every material loaded goes when the bake is done.
		Assert.Contains(BCScene.Logged(3), line => line.StartsWith("setup of 1 meshes"));
		Assert.Null(GameObject.Find("DUMMYMESH"));
	}

	[Fact]
	public void ABakeWhoseMeshBuilderFailsStillFinishes()
	{
		TestScene.Fresh();
		new GameObject("Main Camera").AddComponent<Camera>();
		GameObject level = new GameObject("Level");
		level.SetActive(false);
		TileMeshReference broken = Tiles("Broken", level.transform, null, null);
		// The four little-endian bytes read as a count of 1, so reading the first mesh index runs
		// off the end of the data. The materials are null as well.
		TestScene.Set(broken, "_data", new byte[] { 1, 0, 0, 0 }); // one placement promised, none written
		level.AddComponent<TileMeshRefOwner>().AddReferences(new System.Collections.Generic.List<TileMeshReference> { broken });
		var log = BCScene.Logged(0, () =>
		{
			level.SetActive(true);
			// The loop waits for the DUMMYMESH object to go rather than for a MeshFilter, since
			// this reference's placements can't be read.
			for (int i = 0; i < 200 && GameObject.Find("DUMMYMESH") != null; i++)
			{
				System.Threading.Thread.Sleep(1);
				Engine.Step();
			}
		});
		Assert.Null(GameObject.Find("DUMMYMESH"));
		Assert.Contains(log, line => line.StartsWith("setup of 1 meshes"));
	}

	static TileBrushTile Tile(string name, params TileBrushTile.Mode[] modes)
	{
		TileBrushTile tile = TestScene.Asset<TileBrushTile>(name);
		// Each mode becomes one neighbour rule, in the order given. The tests read index 1 as
		// above, 3 as left, 4 as right and 6 as below.
		tile.SetNeighbors(modes.Select(m => new TileBrushTile.Neighbor { mode = m }).ToArray());
		return tile;
	}

	[Fact]
	public void ABrushPicksTheMostSpecificTileThatMatchesItsNeighbours()
	{
		const TileBrushTile.Mode A = TileBrushTile.Mode.Any, N = TileBrushTile.Mode.None, S = TileBrushTile.Mode.Same;
		TileBrushTile fill = Tile("Fill", A, A, A, A, A, A, A, A);
		TileBrushTile edge = Tile("Edge", A, N, A, A, A, A, A, A);
		TileBrushTile corner = Tile("Corner", A, N, A, N, S, A, S, A);
		TileBrush grass = TestScene.Asset<TileBrush>("Grass", "_tiles", new[] { fill, edge, corner });
		// Corner has four rules that aren't Any, edge has one and fill has none, and prioritizing
		// puts them in that order. Matching below returns the first tile in this order whose rules
		// all hold.
		grass.PrioritizeTiles();
		Assert.Equal(new[] { corner, edge, fill }, grass.GetTiles());

		TileBrushTile.Neighbor[] Around(params TileBrush[] brushes)
		{
			return brushes.Select(b => new TileBrushTile.Neighbor { brushTile = b }).ToArray();
		}
		TileBrush stone = TestScene.Asset<TileBrush>("Stone");
		// With every neighbour grass, both edge and corner want None above, so only fill fits.
		Assert.Same(fill, grass.GetMatchingTile(Around(grass, grass, grass, grass, grass, grass, grass, grass)));
		Assert.Same(edge, grass.GetMatchingTile(Around(grass, null, grass, grass, grass, grass, grass, grass)));
		// None holds where the neighbour is null, and Same holds where it is grass at 4 and 6, so
		// the corner matches before the edge.
		Assert.Same(corner, grass.GetMatchingTile(Around(null, null, null, null, grass, null, grass, grass)));
		// The corner needs its own brush to the right and below.
		Assert.Same(edge, grass.GetMatchingTile(Around(null, null, null, null, stone, null, grass, grass)));

		// A quarter turn moves the edge's open side from above to the left.
		TileBrushTile.Neighbor[] turned = edge.GetRotatedNeighbors(2);
		Assert.Equal(N, turned[3].mode);
		Assert.Equal(A, turned[1].mode);

		// A tile with fewer than eight rules, or none, leaves the rest open.
		TileBrushTile top = Tile("Top", N), bare = TestScene.Asset<TileBrushTile>("Bare");
		TileBrush sand = TestScene.Asset<TileBrush>("Sand", "_tiles", new[] { bare, top });
		sand.PrioritizeTiles();
		Assert.Equal(new[] { top, bare }, sand.GetTiles());
		Assert.Same(top, sand.GetMatchingTile(Around(null, sand, sand, sand, sand, sand, sand, sand)));
		// With sand at index 0, the top tile's None rule fails, and the tile without rules takes
		// the rest.
		Assert.Same(bare, sand.GetMatchingTile(Around(sand, sand, sand, sand, sand, sand, sand, sand)));
	}

	[Fact]
	public void GeneratedMeshesTakeTheirShapeAndSplittersHashPositions()
	{
		TestScene.Fresh();
		GameObject pipe = new GameObject("Pipe");
		pipe.SetActive(false);
		CylinderMesh cyl = pipe.AddComponent<CylinderMesh>();
		TestScene.Set(cyl, "_steps", 4);
		TestScene.Set(cyl, "_radius", 2f);
		pipe.SetActive(true);
		Mesh m = pipe.GetComponent<MeshFilter>().sharedMesh;
		// Four steps give four side quads of two triangles each, which is 24 indices. All 16
		// vertices sit at radius 2 in the y-z plane and half a unit along x either way, so the
		// axis runs along x.
		Assert.Equal(24, m.triangles.Length);
		Vector3[] v = m.vertices, n = m.normals;
		for (int i = 0; i < 16; i++)
		{
			Assert.Equal(2f, new Vector2(v[i].y, v[i].z).magnitude, 3);
			Assert.Equal(0.5f, Mathf.Abs(v[i].x), 3);
			// Each normal points outward, with a positive dot product against the vertex's
			// direction from the axis.
			Assert.True(Vector3.Dot(n[i], new Vector3(0, v[i].y, v[i].z)) > 0f);
		}

		GameObject floor = new GameObject("Floor");
		floor.AddComponent<WorldTexCoordQuad>();
		// The component is added to an active object, so one step is enough for the mesh to exist.
		Engine.Step();
		Mesh quad = floor.GetComponent<MeshFilter>().sharedMesh;
		Fx.Near(new Vector3(-0.5f, 0, -0.5f), quad.vertices[0]);
		Assert.Equal(new Vector2(-0.5f, -0.5f), quad.uv[0]);
		floor.transform.position = new Vector3(3, 0, 1);
		Engine.Step();
		// The UVs follow world x and z. Vertex 0 at local (-0.5, 0, -0.5), moved by (3, 0, 1),
		// gives (2.5, 0.5), and the Mesh object read earlier shows the change.
		Assert.Equal(new Vector2(2.5f, 0.5f), quad.uv[0]);

		GameObject root = new GameObject("Root");
		GameObject split = new GameObject("Split");
		split.transform.SetParent(root.transform, false);
		split.transform.position = new Vector3(10, 0, 20);
		split.AddComponent<MeshSplitter>();
		MeshSplitter.MeshSplitterData data = MeshSplitter.GetMeshSplitters(root.transform);
		// A point 6 along x and 5 along z from the splitter hashes to the splitter's own x and z,
		// and the point's height doesn't stop the match. A point 8 along x gets no cell.
		Assert.True(data.GetHashPos(new Vector3(16, 5, 25), out int x, out int y));
		Assert.Equal((10, 20), (x, y));
		Assert.False(data.GetHashPos(new Vector3(18, 0, 20), out x, out y));
		// A hierarchy with no splitter gives null.
		Assert.Null(MeshSplitter.GetMeshSplitters(pipe.transform));
	}
}
