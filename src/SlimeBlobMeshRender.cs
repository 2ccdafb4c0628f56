/*
 * Rebuilds the blob mesh from the slime parts on each call, mapping the parts into unit space and
 * fitting the mesh to their bounds.
 */
using UnityEngine;

public class SlimeBlobMeshRender : SlimeRenderer {

	[SerializeField]
	private MCMesh _blobMesh;
	[SerializeField]
	private float _blobStr = 1f;
	[SerializeField]
	private float _blobSub = 12f;

	public override void RenderSlime (SlimeSimulator.Part[] parts, Vector3 pointMin, Vector3 pointMax)
	{
		Vector3 mean = (pointMin + pointMax) * 0.5f;
		
		Vector3 scale = Vector3.Max(pointMax - pointMin + Vector3.one * 0.25f, Vector3.one);
		Vector3 invC = MathUtility.InvVec(scale) * 0.5f;
		
		_blobMesh.Reset();
		for (int i = parts.Length - 1; i >= 0; i--) {
			// Example: bounds (0,0,0) to (2,0.5,0) give scale (2.25,1,1), and a part at (2,0.5,0)
			// maps to about (0.72,0.63,0.5).
			_blobMesh.AddBall(MathUtility.CompMul(parts[i].pos - mean, invC) + Vector3.one * 0.5f, _blobStr, _blobSub);
		}
		_blobMesh.Render();
		
		_blobMesh.transform.localPosition = mean;
		_blobMesh.transform.localScale = scale;
	}
}
