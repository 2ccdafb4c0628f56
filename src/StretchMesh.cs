using UnityEngine;

/// <summary>
/// Stretches the mesh of its MeshFilter between two local points: the vertices at the front of
/// _axis follow the start, those at the back follow the end, and the ones between follow the
/// point between them in proportion. Show makes the renderer visible, Hide hides it.
/// </summary>
public class StretchMesh : MonoBehaviour
{
	[SerializeField]
	private MeshFilter _filter;

	[SerializeField]
	private Renderer _renderer;

	[SerializeField]
	private Vector3 _axis = Vector3.up;

	private Mesh mesh;
	private Vector3[] baseVerts;
	private float[] weights;

	private void Setup()
	{
		if(mesh != null || _filter == null)
			return;
		mesh = _filter.mesh;
		baseVerts = mesh.vertices;
		weights = new float[baseVerts.Length];
		float min = float.MaxValue;
		float max = float.MinValue;
		for(int i = 0; i < baseVerts.Length; i++)
		{
			float d = Vector3.Dot(baseVerts[i], _axis);
			min = Mathf.Min(min, d);
			max = Mathf.Max(max, d);
		}
		// The back of the mesh (least along the axis) gets weight 1, the front 0.
		for(int i = 0; i < baseVerts.Length; i++)
			weights[i] = max > min ? Mathf.InverseLerp(max, min, Vector3.Dot(baseVerts[i], _axis)) : 0f;
	}

	public void Show(Vector3 start, Vector3 end)
	{
		if(_renderer != null)
			_renderer.enabled = true;
		UpdateStretch(start, end);
	}

	public void Hide()
	{
		if(_renderer != null)
			_renderer.enabled = false;
	}

	public void UpdateStretch(Vector3 start, Vector3 end)
	{
		Setup();
		if(mesh == null)
			return;
		Vector3[] verts = new Vector3[baseVerts.Length];
		for(int i = 0; i < verts.Length; i++)
			verts[i] = baseVerts[i] + Vector3.Lerp(start, end, weights[i]);
		mesh.vertices = verts;
		mesh.RecalculateBounds();
	}
}
