/*
 * Builds a slime simulator by hand and checks where it comes to rest. Private fields are set by
 * name through TestScene.Set while the objects are inactive, and the objects are then switched on.
 * The test runs the simulation until it disables itself, reads the private parts through Parts,
 * and checks the parts' heights, the blob mesh's placement around them and a sheet mesh spread
 * over them.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class SlimeTests
{
	static SlimeSimulator.Part[] Parts(SlimeSimulator sim)
	{
		// The array is read by reflection from the private field named "parts", so renaming that
		// field breaks this test.
		return (SlimeSimulator.Part[])typeof(SlimeSimulator).GetField("parts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sim);
	}

	/// <summary>A flat 3 by 3 grid on the XZ plane.</summary>
	static Mesh Sheet()
	{
		Mesh m = new Mesh();
		Vector3[] v = new Vector3[9];
		// i % 3 - 1 and i / 3 - 1 give x and z from -1 to 1, so vertex 0 is at (-1,0,-1), vertex 4
		// is the centre and vertex 8 is at (1,0,1).
		for (int i = 0; i < 9; i++) v[i] = new Vector3(i % 3 - 1, 0, i / 3 - 1);
		m.vertices = v;
		// Eight triangles, two for each of the four grid squares.
		m.triangles = new[] { 0, 3, 1, 1, 3, 4, 1, 4, 2, 2, 4, 5, 3, 6, 4, 4, 6, 7, 4, 7, 5, 5, 7, 8 };
		return m;
	}

	[Fact]
	public void TheSlimeSettlesAboveItsPlaneItsMeshesFollowAndItStopsWhenStill()
	{
		TestScene.Fresh();
		GameObject go = new GameObject("Slime");
		// The object stays inactive until every field below has been set.
		go.SetActive(false);
		go.transform.position = new Vector3(0, 1, 0);
		SlimeSimulator sim = go.AddComponent<SlimeSimulator>();
		TestScene.Set(sim, "_parts", 12);
		// The floor plane is 1 below the parts' start.
		TestScene.Set(sim, "_plane", new Vector4(0, 1, 0, 1));
		TestScene.Set(sim, "_size", new Vector3(0.5f, 0.5f, 0.5f));
		// Parts push apart when closer than 0.2 and pull together a little further out.
		TestScene.Set(sim, "_forces", new AnimationCurve(new Keyframe(0, -2f), new Keyframe(0.2f, 0f), new Keyframe(0.4f, 0.3f), new Keyframe(0.8f, 0f)));
		GameObject blobObj = new GameObject("Blob");
		blobObj.transform.SetParent(go.transform, false);
		blobObj.SetActive(false);
		MCMesh blob = blobObj.AddComponent<MCMesh>();
		TestScene.Set(blob, "_gridSize", 6);
		blobObj.SetActive(true);
		SlimeBlobMeshRender blobRender = go.AddComponent<SlimeBlobMeshRender>();
		TestScene.Set(blobRender, "_blobMesh", blob);
		TestScene.Set(sim, "_renderer", blobRender);
		go.SetActive(true);

		GameObject sheetObj = new GameObject("Sheet");
		SlimeMeshRender sheet = sheetObj.AddComponent<SlimeMeshRender>();
		TestScene.Set(sheet, "_mesh", Sheet());
		TestScene.Set(sheet, "_blobRadius", 0.15f);

		// Half a second in, the simulation is still running and the blob mesh already has
		// vertices.
		Engine.Run(0.5f);
		Assert.True(sim.enabled);
		Mesh mesh = blob.GetComponent<MeshFilter>().sharedMesh;
		Assert.True(mesh.vertexCount > 0);

		// This runs at most 1800 frames, 30 seconds at 60 a second, stopping as soon as the
		// simulator disables itself.
		for (int i = 0; i < 60 * 30 && sim.enabled; i++) Engine.Step();
		Assert.False(sim.enabled);
		SlimeSimulator.Part[] parts = Parts(sim);
		Vector3 min = parts[0].pos, max = parts[0].pos;
		foreach (SlimeSimulator.Part p in parts)
		{
			// The floor plane lies at y -1, so resting parts are expected on it, within 0.01 below
			// it and 0.5 above it.
			Assert.InRange(p.pos.y, -1.01f, -0.5f);
			min = Vector3.Min(min, p.pos);
			max = Vector3.Max(max, p.pos);
		}
		// The blob mesh sits over the parts' bounds, and its surface wraps every part.
		Fx.Near((min + max) * 0.5f, blob.transform.localPosition);
		Bounds b = mesh.bounds;
		Vector3 scale = blob.transform.localScale;
		// The mesh bounds are taken into the parent's space by scaling them and offsetting them by
		// the blob's local position.
		Vector3 lo = blob.transform.localPosition + Vector3.Scale(b.min, scale), hi = blob.transform.localPosition + Vector3.Scale(b.max, scale);
		foreach (SlimeSimulator.Part p in parts)
			for (int k = 0; k < 3; k++) Assert.InRange(p.pos[k], lo[k], hi[k]);

		// A sheet spread over the parts lies on top of them.
		sheet.RenderSlime(parts, min, max);
		Vector3[] v = sheetObj.GetComponent<MeshFilter>().sharedMesh.vertices;
		Fx.Near(new Vector3(min.x, v[0].y, min.z), v[0]);
		Fx.Near(new Vector3(max.x, v[8].y, max.z), v[8]);
		// The sheet may reach 1 below the lowest part and up to 0.15, the blob radius, above the
		// highest.
		foreach (Vector3 p in v) Assert.InRange(p.y, min.y - 1f, max.y + 0.15f);
		Assert.True(v[4].y >= min.y);
	}
}
