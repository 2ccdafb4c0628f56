/*
 * Checks two mesh effects. A lightning bolt is built of quads from a start to a target, fades, and
 * is deactivated after its flash. A pooled trail grows as its transform moves and goes back to
 * TrailPool once its points expire. The bolt has zero arc and equal minimum and maximum widths, so
 * its vertices are fixed and can be compared exactly.
 */
using UnityEngine;
using Xunit;

[Collection("engine")]
public class LightningTrailTests
{
	[Fact]
	public void ABoltRunsFromStartToTargetInQuadsFadesAndGoesAfterItsFlash()
	{
		TestScene.Fresh();
		Lightning bolt = Fx.Prefab<Lightning>("Bolt", "_arcRatio", 0f, "_segmentMinWidth", 0.2f, "_segmentMaxWidth", 0.2f,
			"_fadeCurve", AnimationCurve.Linear(0, 0, 1, 1), "_startColor", Color.white, "_endColor", Color.black);
		// The renderer is given a material so its _Color can be read after each step.
		bolt.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		LightningQuickEffect prefab = Fx.Prefab<LightningQuickEffect>("Zap", "_lightning", bolt, "_length", 3f);
		Engine.Step();

		EffectFactory.Instance.PlayQuickEffect(prefab, Vector3.zero, Vector3.right, null);
		Lightning zap = Object.FindObjectOfType<Lightning>();
		Mesh mesh = zap.GetComponent<MeshFilter>().sharedMesh;
		// 3 units in segments of 0.75: four quads, each 0.2 wide across the bolt.
		Assert.Equal(24, mesh.triangles.Length);
		// Two triangles of three indices per quad give 24. Each quad's vertices run start and end
		// at +0.1 z, then the same at -0.1.
		Vector3[] v = mesh.vertices;
		for (int i = 0; i < 4; i++)
		{
			Fx.Near(new Vector3(0.75f * i, 0, 0.1f), v[i * 4]);
			Fx.Near(new Vector3(0.75f * (i + 1), 0, 0.1f), v[i * 4 + 1]);
			Fx.Near(new Vector3(0.75f * i, 0, -0.1f), v[i * 4 + 2]);
			Fx.Near(new Vector3(0.75f * (i + 1), 0, -0.1f), v[i * 4 + 3]);
		}

		Engine.Step();
		Color early = zap.GetComponent<MeshRenderer>().sharedMaterial.GetColor("_Color");
		Engine.Step();
		Color later = zap.GetComponent<MeshRenderer>().sharedMaterial.GetColor("_Color");
		Assert.True(later.r > early.r);
		Engine.Run(0.45f);
		// 0.45 later the bolt has been deactivated.
		Assert.False(zap.gameObject.activeSelf);
	}

	[Fact]
	public void ATrailGrowsAsItMovesAndReturnsToThePoolAfterItsTime()
	{
		TestScene.Fresh();
		BetterTrailRenderer prefab = Fx.Prefab<BetterTrailRenderer>("Trail", "_minDist", 0.1f, "_time", 0.5f, "_length", 1f);
		Engine.Step();

		TrailRef trail = TrailPool.Instance.GetTrail(prefab, Vector3.zero, Quaternion.identity);
		BetterTrailRenderer renderer = TrailPool.Instance.GetComponentInChildren<BetterTrailRenderer>();
		Mesh mesh = renderer.GetComponent<MeshFilter>().sharedMesh;
		Engine.Step();
		int first = mesh.vertexCount;
		for (int i = 1; i <= 5; i++)
		{
			// Each move of 0.15 exceeds the _minDist of 0.1, so every step adds a point; the fifth
			// move ends at 0.75.
			trail.SetTransform(new Vector3(0.15f * i, 0, 0), Quaternion.identity);
			Engine.Step();
		}
		Assert.True(mesh.vertexCount >= first + 10);
		// Each point gives a pair: the point and its tip along forward.
		Vector3[] v = mesh.vertices;
		Fx.Near(v[0] + Vector3.forward, v[1]);
		Fx.Near(new Vector3(0.75f, 0, 0), v[v.Length - 2]);

		// Left alone, its points die out and the pool takes it back for the next request.
		Engine.Run(0.6f);
		Assert.False(trail.IsActive);
		Assert.False(renderer.gameObject.activeSelf);
		TrailPool.Instance.GetTrail(prefab, Vector3.one, Quaternion.identity);
		Assert.True(renderer.gameObject.activeSelf);
		// The second request reuses the same renderer, so the pool still holds only one.
		Assert.Single(TrailPool.Instance.GetComponentsInChildren<BetterTrailRenderer>(true));
	}
}
