/*
 * Drapes a template mesh over the slime parts. Each vertex is spread over the parts' bounding box
 * in x and z, then dropped to where a vertical probe first meets a part sphere, or sags below the
 * nearest part if none is hit. The first render runs SetupMesh, which stores each vertex as
 * normalized coordinates.
 */
using UnityEngine;

public class SlimeMeshRender : SlimeRenderer {

	[SerializeField]
	private float _blobRadius = 0.1f;
	[SerializeField]
	private float _sag = 0.1f;
	
	[SerializeField]
	private Mesh _mesh;
	[SerializeField]
	private Vector3 _meshRight = Vector3.right;
	[SerializeField]
	private Vector3 _meshForward = Vector3.forward;

	private MeshFilter meshFilter;
	private Mesh mesh;
	private Vector3[] baseVerts;

	private void OnDestroy() {
		if (mesh != null) {
			DestroyImmediate(mesh);
		}
	}

	private void SetupMesh() {
		if (mesh != null) {
			DestroyImmediate(mesh);
		}

		meshFilter = gameObject.GetOrAddComponent<MeshFilter>();
		if (_mesh != null) {
			meshFilter.sharedMesh = _mesh;
		} else {
			_mesh = meshFilter.sharedMesh;
		}
		// meshFilter.mesh instantiates a copy, which OnDestroy and any repeated setup destroy.
		mesh = meshFilter.mesh;
		Vector3[] verts = mesh.vertices;
		Vector3 vMax = verts[0];
		Vector3 vMin = vMax;
		for (int i = verts.Length - 1; i > 0; i--) {
			vMin = Vector3.Min(verts[i], vMin);
			vMax = Vector3.Max(verts[i], vMax);
		}
		Vector3 center = (vMax + vMin) * 0.5f;
		Vector3 ext = (vMax - vMin) * 0.5f;
		Vector3 rightExt = MathUtility.InvVec(Vector3.Project(ext, _meshRight));
		Vector3 forwardExt = MathUtility.InvVec(Vector3.Project(ext, _meshForward));
		Vector3 upExt = Vector3.Cross(_meshRight, _meshForward).normalized;
		Vector3 up = MathUtility.InvVec(Vector3.Project(ext, upExt));
		for (int i = verts.Length - 1; i >= 0; i--) {
			Vector3 v = verts[i] - center;
			float rightDot = Vector3.Dot(v, rightExt);
			float forwardDot = Vector3.Dot(v, forwardExt);
			float upDot = Vector3.Dot(v, up);
			// Stored as (right, forward, up); RenderSlime reads x and y as multiples of the
			// slime's half-extent along x and z.
			verts[i] = new Vector3(rightDot, forwardDot, upDot);
		}
		baseVerts = verts;
	}

	private bool GetHeightAt(SlimeSimulator.Part[] parts, Vector3 P, float minY, out float height) {
		Vector3 L1 = P;
		L1.y = minY;
		bool issue = false;
		Vector3 nearestPoint = P;
		float nearestDistanceSqr = 100000f;
		for (int i = parts.Length - 1; i >= 0; i--) {
			Vector3 C = parts[i].pos;
			Vector3 v1, v2;
			if (PhysicsUtility.LineSphereIntersect(P, L1, C, _blobRadius, out v1, out v2)) {
				// Shortens the probe to the hit point for the parts still to be tested.
				L1 = v1;
				issue = true;
			}
			if (!issue) {
				float dSqr = (C - P).sqrMagnitude;
				if (dSqr < nearestDistanceSqr) {
					nearestPoint = C;
					nearestDistanceSqr = dSqr;
				}
			}
		}
		if (!issue) {
			float mul = (nearestPoint - P).sqrMagnitude;
			// Example: a nearest part 2 units away with _sag 0.1 gives a height 0.4 below it; with
			// no parts the height stays at P.y.
			L1.y = nearestPoint.y - mul * _sag;
		}
		height = L1.y;
		return issue;
	}

	public override void RenderSlime (SlimeSimulator.Part[] parts, Vector3 pointMin, Vector3 pointMax)
	{
		if (meshFilter == null) {
			SetupMesh();
		}

		Vector3 mean = (pointMin + pointMax) * 0.5f;
		Vector3 ext = (pointMax - pointMin) * 0.5f;
		Vector3 rightExt = Vector3.right * ext.x;
		Vector3 forwardExt = Vector3.forward * ext.z;
		Vector3[] verts = mesh.vertices;
		for (int i = verts.Length - 1; i >= 0; i--) {
			Vector3 v = baseVerts[i];
			float rightV = v.x;
			float forwardV = v.y;
			Vector3 P = mean + rightExt * rightV + forwardExt * forwardV;
			float height;
			// The probe runs from the top of the bounding box down to its bottom.
			GetHeightAt(parts, P + Vector3.up * ext.y, pointMin.y, out height);
			// Since P.y equals mean.y, the vertex y ends up equal to the found height.
			verts[i] = P + Vector3.up * (height - mean.y);
		}
		mesh.vertices = verts;
	}
}
