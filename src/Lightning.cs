/*
 * Draws a flickering lightning bolt as a strip of textured quads running from this object to a
 * target point. StartLightning builds the first bolt and picks a random lifetime. Each update
 * counts that lifetime down and fades the material color through _fadeCurve. When the lifetime
 * expires, the update either builds a new random bolt toward the current target or, once Stop has
 * been called, deactivates the object. A second timer moves texture frames along the quads of an
 * _xFrames by _yFrames atlas.
 */
using UnityEngine;
using System;

public class Lightning : UpdateBehaviour, IUpdatable
{
	[SerializeField] private AnimationCurve _fadeCurve;
	
	[SerializeField] private Vector3 _up = Vector3.up;
	[SerializeField] private float _segmentLength = 0.75f;
	[SerializeField] private float _segmentMinWidth = 0.1f;
	[SerializeField] private float _segmentMaxWidth = 0.4f;
	[SerializeField] private float _arcRatio = 0.333f;
	[SerializeField] private float _fadeTimeMin = 0.1f;
	[SerializeField] private float _fadeTimeMax = 0.4f;
	[SerializeField] private float _animTime = 0.075f;
	[SerializeField] private int _xFrames = 2;
	[SerializeField] private int _yFrames = 4;
	
	[SerializeField] private Color _startColor = Color.white;
	[SerializeField] private Color _endColor = Color.black;
	[SerializeField] private string _colorProp = "_Color";
	
	private float timer = 0.25f;
	/// <summary>
	/// This is the reciprocal of the current lifetime, so timer * timeScale runs from 1 down to 0.
	/// </summary>
	private float timeScale = 1.0f;
	
	private float rotTimer = 0.075f;
	
	private MeshRenderer savedMeshRenderer;
	private Material savedMaterial;

	private Vector3 target;

	private bool stop;
	
	/// <summary>
	/// The width scale of the last build, reused when the bolt rebuilds itself.
	/// </summary>
	private float prevScale = 1;
	
	void IUpdatable.UpdateObject()
	{
		timer -= Time.deltaTime;
		rotTimer -= Time.deltaTime;

		if (rotTimer < 0)
		{
			RotateLightningUVs ();
			rotTimer = _animTime;
		}
		if (timer < 0)
		{
			if(stop) {
				gameObject.SetActive(false);
				return;
			}

			BuildLightning (transform.position, target, prevScale);
			timer = UnityEngine.Random.Range(_fadeTimeMin, _fadeTimeMax);
			timeScale = 1.0f / timer;
		}

		// For example, a lifetime of 0.2 with 0.05 left gives timeScale = 5 and st = 0.75. The
		// curve value at 0.75 then blends from _endColor toward _startColor.
		float st = 1-Mathf.Clamp01(timer * timeScale);
		float fade = _fadeCurve.Evaluate(st);
		Material.SetColor(_colorProp, Color.Lerp(_endColor, _startColor, fade));
	}
	
	private MeshRenderer MeshRenderer { get {
			if(savedMeshRenderer == null) { savedMeshRenderer = GetComponent<MeshRenderer>(); }
			return savedMeshRenderer;
		} }
	
	/// <summary>
	/// Renderer.material returns this renderer's own material instance, and OnDestroy destroys it.
	/// </summary>
	private Material Material { get {
			if(savedMaterial == null) { savedMaterial = MeshRenderer.material; }
			return savedMaterial;
	}}
	
	private VertListMesh savedVertList;
	private VertListMesh VertList { get {
			if(savedVertList == null) {
				savedVertList = gameObject.GetOrAddComponent<VertListMesh>();
			}
			return savedVertList;
	} }

	public bool IsActive { get { return gameObject.activeInHierarchy; } }
	
	public void Stop() {
		stop = true;
	}
	
	public void StartLightning(Vector3 t, float scale = 1)
	{
		stop = false;

		timer = UnityEngine.Random.Range(_fadeTimeMin, _fadeTimeMax);
		timeScale = 1.0f / timer;
		rotTimer = _animTime;

		target = t;
		BuildLightning (transform.position, target, scale);
	}
	
	public void SetTarget(Vector3 t) {
		target = t;
	}
	
	private Vector2 GetRandomTexcoordOffset()
	{
		// select a frame based off xFrames and yFrames
		int i = UnityEngine.Random.Range(0, _xFrames * _yFrames);
		
		// divide i by xFrames and take the remainder
		float x = (float) (i % _xFrames) / _xFrames;
		
		// divide i by xFrames and take the floor
		float y = Mathf.Floor((float) (i / _xFrames)) / _yFrames;
		
		// For example, with 2 by 4 frames and i = 5, x = 0.5 and y = floor(5/2)/4 = 0.5, which is
		// the corner of that frame's cell.
		return new Vector2(x, y);
	}
	
	/// <summary>
	/// Splits the straight line into segments of at most _segmentLength. Each point is pushed
	/// sideways, perpendicular to both the line and _up, by a random amount within
	/// ±i(1−i)·dist·_arcRatio. The ends stay fixed and the middle can wander up to a quarter of
	/// dist·_arcRatio.
	/// </summary>
	private Vector3[] BuildLine(Vector3 from, Vector3 to)
	{
		// build the number of segments given the desired length
		Vector3 diff = to - from;
		float dist = diff.magnitude;
		
		// find the direction of max perturbance
		Vector3 perturb = Vector3.Cross(diff, _up);
		perturb.Normalize();
		perturb *= dist * _arcRatio;
		
		// For example, dist = 3 with _segmentLength = 0.75 gives 4 segments and 5 points.
		int segments = (int) Mathf.Ceil(dist / _segmentLength);
		Vector3[] res = new Vector3[segments + 1];
		
		// create a list of positions by lerping in "i" segments
		int j = 0;
		float di = 1.0f / segments;
		// The j guard caps the loop at `segments` writes even if the float step overshoots. The
		// final slot is then set exactly to `to`.
		for(float i=0; i<=1 && j < segments; i += di)
		{
			float curve = i * (1 - i);
			
			res[j] = from + diff * i
				// pertub along the arc-line
				+ perturb * UnityEngine.Random.Range(-curve, curve);
			j++;
		}
		
		res[segments] = to;
		return res;
	}
	
	private void BuildLightning(Vector3 from, Vector3 to, float scale) {
		prevScale = scale;

		float width = UnityEngine.Random.Range(_segmentMinWidth, _segmentMaxWidth) * scale;
		
		// center around transform position
		from -= transform.position;
		// Only the position is subtracted, so the points are offsets from this object with no
		// rotation or scale removed.
		to -= transform.position;
		
		// build the line points 
		Vector3[] line = BuildLine(from, to);
		int len = line.Length - 1;
		VertListMesh v = VertList;

		VertList.Clear();

		float fdx = 1f / (float) _xFrames;
		float fdy = 1f / (float) _yFrames;
		
		for(int i=0; i<len; i++)
		{
			// build the cross-shape for the quad
			// find the perpendicular to the current line without
			// any part in the up direction
			Vector3 start = line[i];
			Vector3 end = line[i+1];
			Vector3 cross = end - start;
			cross = Vector3.Cross(cross, _up);
			// The perpendicular is scaled to half the width, so each quad spans the full random
			// width.
			cross *= 0.5f * width / cross.magnitude;
			
			// get the random tex coords
			Vector2 tc = GetRandomTexcoordOffset();

			v.AddQuad(
				start + cross, end + cross,
				start - cross, end - cross,
				tc, tc + new Vector2(fdx, 0), tc + new Vector2(0, fdy), tc + new Vector2(fdx, fdy));
		}

		v.Flush();
	}

	/// <summary>
	/// Rotates the array in place so that the element at offset comes first. For example,
	/// [a,b,c,d,e,f] with offset 4 becomes [e,f,a,b,c,d].
	/// </summary>
	private static void Rotate<T>(T[] list, int offset) {
		// solution found here: http://stackoverflow.com/questions/4978199/array-rotation-with-arraycopy
		int swap = 0;
		int first = offset;
		int count = list.Length;
		while(swap != first) {
			T tmp = list[swap];
			list[swap] = list[first];
			list[first] = tmp;

			swap = swap + 1;
			first++;
			if(first == count) {
				first = offset;
			} else if(swap == offset) {
				offset = first;
			}
		}
	}
	
	private void RotateLightningUVs()
	{
		Vector2[] coords = VertList.GetRawCoords().FullArray();
		if (coords.Length > 4) {
			// Moves the last four coordinates to the front and shifts every other group back by
			// four. Each quad takes the coordinates of the quad before it, so frames travel along
			// the bolt one segment per tick.
			Rotate (coords, coords.Length - 4);

			if (stop) {
				// After Stop, the head quad gets all-zero coordinates instead of a new random
				// frame.
				coords [0] = coords [1] = coords [2] = coords [3] = Vector2.zero;

			} else {
				Vector2 offset = GetRandomTexcoordOffset ();

				float fdx = 1f / (float)_xFrames;
				float fdy = 1f / (float)_yFrames;

				coords [0] = offset;
				coords [1] = offset + new Vector2 (1f / (float)_xFrames, 0);
				coords [2] = offset + new Vector2 (0, fdy);
				coords [3] = offset + new Vector2 (fdx, fdy);
			}

			VertList.ApplyCoords ();
		}
	}

	private void OnDestroy()
	{
		if (savedMaterial != null) {
			// Frees the material instance taken through the Material property.
			Destroy(savedMaterial);
		}
	}
}
