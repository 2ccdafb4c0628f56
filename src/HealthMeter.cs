/*
 * Draws health as a grid of quads, one per _hpPerGrid points of max HP and _gridPerLine per row.
 * Each quad takes a tile from a texture atlas, picked by how much of that cell is filled. Update
 * moves the shown HP toward the wanted value and rebuilds the mesh when its rounded-up value
 * changes or max HP was set. Each quad gets a repeatable pseudo-random rotation from
 * _rotationSeed. Optional background and foreground renderers get textures picked by max HP, and
 * an effect object plays at the last cell when max HP is set without instant.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//meter that tiles picks from a texture grid
public partial class HealthMeter : HealthMeterBase
{
	[SerializeField]
	private Material _mat;
	[SerializeField]
	private Vector2 _gridSize = Vector2.one;
	[SerializeField]
	private Vector2 _gridBorder = Vector2.zero;
	[SerializeField]
	private Vector2 _gridAnchor = Vector2.zero;
	[SerializeField]
	private int _tileGridX;
	[SerializeField]
	private int _tileGridY;
	[SerializeField]
	private int _hpPerGrid = 4;
	[SerializeField]
	private int _gridPerLine = 10;
	[SerializeField]
	private float _changeSpeed;
	[SerializeField]
	private int _rotationSeed;
	[SerializeField]
	private Range _rotRange;
	private float currentHp;
	private float maxHp;
	/// <summary>
	/// wantedHp is the target from SetHealth; currentHp is the displayed value that Update moves
	/// toward it.
	/// </summary>
	private float wantedHp;
	/// <summary>
	/// A cell uses tileIndex when both its own HP and its own max HP are strictly above these
	/// thresholds.
	/// </summary>
	[Serializable]
	public class HpData
	{
		public float hpMoreThan;
		public float maxHpMoreThan;
		public int tileIndex;
	}
	[Serializable]
	public class BackData
	{
		public float maxHpMoreThan;
		public Texture2D texture;
	}
	[SerializeField]
	private Renderer _background;
	[SerializeField]
	private Renderer _foreground;
	[SerializeField]
	private HpData[] _hpData;
	[SerializeField]
	private BackData[] _backData;
	[SerializeField]
	private BackData[] _frontData;
	
	private List<HpData> RealData
	{
		get
		{
			if (sortedHpData == null)
			{
				sortedHpData = new List<HpData>(_hpData);
				// Sorts by max HP threshold, then by HP threshold, so the backward search in
				// GetTileIndex meets the highest entries first. Casting the difference to int
				// treats gaps below 1 as equal.
				sortedHpData.Sort(delegate(HpData a, HpData b) {
					if (a.maxHpMoreThan < b.maxHpMoreThan)
					{
						return -1;
					}
					if (a.maxHpMoreThan > b.maxHpMoreThan)
					{
						return 1;
					}
					return (int)(a.hpMoreThan - b.hpMoreThan);
				});
			}
			return sortedHpData;
		}
	}
	
	private List<BackData> RealBackData
	{
		get
		{
			if (sortedBackData == null)
			{
				sortedBackData = new List<BackData>(_backData);
				sortedBackData.Sort(delegate(BackData a, BackData b) {
					// Ascending by threshold, for the same backward search in GetBackTex.
					return (int)(a.maxHpMoreThan - b.maxHpMoreThan);
				});
			}
			return sortedBackData;
		}
	}

	private List<BackData> RealFrontData
	{
		get
		{
			if (sortedFrontData == null)
			{
				sortedFrontData = new List<BackData>(_frontData);
				sortedFrontData.Sort(delegate(BackData a, BackData b) {
					return (int)(a.maxHpMoreThan - b.maxHpMoreThan);
				});
			}
			return sortedFrontData;
		}
	}

	private List<HpData> sortedHpData;
	private List<BackData> sortedBackData;
	private List<BackData> sortedFrontData;
	private Material backMat;
	private Material frontMat;

	private int GetTileIndex(float hp, float mhp)
	{
		List<HpData> data = RealData;
		// The search runs from the end and returns the first entry whose thresholds are both
		// exceeded; -1 makes Rebuild skip the cell. Example: a cell with hp 2 and mhp 4 matches
		// the entry (max 3, hp 1) before (max 3, hp 0).
		for (int i = data.Count - 1; i >= 0; --i)
		{
			HpData d = data[i];
			if (mhp > d.maxHpMoreThan && hp > d.hpMoreThan)
			{
				return d.tileIndex;
			}
		}
		return -1;
	}
	
	private static Texture2D GetBackTex(List<BackData> data, float mhp)
	{
		// Returns the texture for the largest threshold below mhp, or null when none is below it.
		for (int i = data.Count - 1; i >= 0; --i)
		{
			BackData d = data[i];
			if (mhp > d.maxHpMoreThan)
			{
				return d.texture;
			}
		}
		return null;
	}
	
	private float texScaleX;
	private float texScaleY;

	private void Awake()
	{
		var mr = GameObjectUtility.GetOrAddComponent<MeshRenderer>(gameObject);
		mr.sharedMaterial = _mat;
		// The atlas has _tileGridX columns and _tileGridY rows, so each tile spans that fraction
		// of the UV range.
		texScaleX = 1.0f / _tileGridX;
		texScaleY = 1.0f / _tileGridY;
		if (_background != null)
		{
			backMat = _background.material;
		}
		if (_foreground != null)
		{
			frontMat = _foreground.material;
		}
		if (_incMaxEffectObj != null)
		{
			_incMaxEffectObj.SetActive(false);
		}
	}

	protected override void OnDestroy()
	{
		if (mesh != null)
		{
			// The mesh and the material instances were created for this component, so it destroys
			// them itself.
			DestroyImmediate(mesh);
		}
		if (backMat != null)
		{
			DestroyImmediate(backMat);
		}
		if (frontMat != null)
		{
			DestroyImmediate(frontMat);
		}
		base.OnDestroy();
	}
	
	public override void SetMaxHealth(float hp, bool instant)
	{
		maxHp = hp;
		shouldRebuild = true;
		if (!instant && _incMaxEffectObj != null)
		{
			//did we change x or y?
			int maxNumGrid = Mathf.CeilToInt(maxHp / _hpPerGrid);
			int maxNumGridX = Mathf.Min(maxNumGrid, _gridPerLine);
			// Example: max 45 with 4 per cell and 10 per line gives 12 cells, 10 across and 2
			// rows.
			int maxNumGridY = ((maxNumGrid - 1) / _gridPerLine) + 1;

			//this way we dont have to rebuild early ;)
			//the vectors are the same as gridX and gridY in Rebuild()
			float worldSizeX = maxNumGridX * _gridSize.x + (maxNumGridX - 1) * _gridBorder.x * _gridSize.x;
			float worldSizeY = maxNumGridY * _gridSize.y + (maxNumGridY - 1) * _gridBorder.y * _gridSize.y;
			Vector3 zeroPos = Vector3.zero - (Vector3.right * worldSizeX * _gridAnchor.x) + (Vector3.up * worldSizeY * _gridAnchor.y);
			Vector3 gridX = Vector3.right * _gridSize.x;
			Vector3 gridY = -Vector3.up * _gridSize.y;
			
			//place on LAST slot
			int i = maxNumGrid - 1;
			int lineX = i % _gridPerLine;
			int lineY = i / _gridPerLine;
			Vector3 pos = zeroPos + gridX * (lineX * (1.0f + _gridBorder.x)) + gridY * (lineY * (1.0f + _gridBorder.y)) + (gridX + gridY) * 0.5f;

			// Toggling the object off and on restarts it at the new spot; Update deactivates it
			// again once its Animation stops playing.
			_incMaxEffectObj.SetActive(false);
			_incMaxEffectObj.transform.localPosition = pos;
			_incMaxEffectObj.SetActive(true);

			//hax
			var anim = _incMaxEffectObj.GetComponent<Animation>();
			if (anim != null)
			{
				anim.Play();
			}
		}
	}
	
	public override void SetHealth(float hp, bool instant)
	{
		wantedHp = hp;
		if (instant)
		{
			currentHp = hp;
			shouldRebuild = true;
		}
	}

	private bool shouldRebuild = false;
	private Mesh mesh;
	private MeshFilter meshFilter;
	
	private MeshFilter Filter
	{
		get
		{
			if (meshFilter == null)
			{
				meshFilter = GameObjectUtility.GetOrAddComponent<MeshFilter>(gameObject);
			}
			return meshFilter;
		}
	}

	private Mesh Mesh
	{
		get
		{
			if (mesh == null)
			{
				mesh = new Mesh();
				Filter.mesh = mesh;
			}
			return mesh;
		}
	}
	
	private void Rebuild()
	{
		shouldRebuild = false;
		// Cell i starts at i*_hpPerGrid HP, so the clamps below give that cell's own fill. With 4
		// per cell and current HP 6, cell 0 gets 4, cell 1 gets 2 and cell 2 gets 0.
		int numGrid = Mathf.CeilToInt(maxHp / _hpPerGrid);
		int numGridX = Mathf.Min(numGrid, _gridPerLine);
		int numGridY = ((numGrid - 1) / _gridPerLine) + 1;
		
		float worldSizeX = numGridX * _gridSize.x + (numGridX - 1) * _gridBorder.x * _gridSize.x;
		float worldSizeY = numGridY * _gridSize.y + (numGridY - 1) * _gridBorder.y * _gridSize.y;
		bounds.x = worldSizeX;
		bounds.y = worldSizeY;

		// Rows grow downward from zeroPos, so anchor (0,0) puts the grid's top-left corner at the
		// origin and (0.5,0.5) centres the grid.
		Vector3 zeroPos = Vector3.zero - (Vector3.right * worldSizeX * _gridAnchor.x) + (Vector3.up * worldSizeY * _gridAnchor.y);
		Vector3 gridX = Vector3.right * _gridSize.x;
		Vector3 gridY = -Vector3.up * _gridSize.y;

		verts.Clear();
		texCoords.Clear();
		tris.Clear();
		for (int i = 0; i < numGrid; ++i)
		{
			int pre = i * _hpPerGrid;
			float hp = Mathf.Clamp(currentHp - pre, 0.0f, _hpPerGrid);
			float mhp = Mathf.Clamp(maxHp - pre, 0.0f, _hpPerGrid);
			int index = GetTileIndex(hp, mhp);
			if (index < 0)
			{
				continue;
			}
			
			int tileIndexX = index % _tileGridX;
			int tileIndexY = index / _tileGridX;
			float minX = tileIndexX * texScaleX;
			float maxX = minX + texScaleX;
			// V is counted from the top of the atlas: tile row 0 spans V from 1 down to 1 -
			// texScaleY.
			float minY = 1.0f - (tileIndexY * texScaleY);
			float maxY = minY - texScaleY;
			
			int lineX = i % _gridPerLine;
			int lineY = i / _gridPerLine;
			// Spacing is one cell plus the border fraction, and half a cell is added so pos is the
			// cell's centre.
			Vector3 pos = zeroPos + gridX * (lineX * (1.0f + _gridBorder.x)) + gridY * (lineY * (1.0f + _gridBorder.y)) + (gridX + gridY) * 0.5f;
			
			Vector2 randX;
			Vector2 randY;
			GetGridAxes(i, out randX, out randY);
			
			Vector3 oh1;
			Vector3 oh2;
			TransformAxes(gridX * 0.5f, gridY * 0.5f, randX, randY, out oh1, out oh2);
			
			verts.Add(pos - oh1 - oh2);
			verts.Add(pos + oh1 - oh2);
			verts.Add(pos - oh1 + oh2);
			verts.Add(pos + oh1 + oh2);
			
			texCoords.Add(new Vector2(minX, minY));
			texCoords.Add(new Vector2(maxX, minY));
			texCoords.Add(new Vector2(minX, maxY));
			texCoords.Add(new Vector2(maxX, maxY));
			
			//didnt vert these, so uhhh
			int nxt = i * 4;
			tris.Add(nxt);
			tris.Add(nxt + 1);
			tris.Add(nxt + 2);
			tris.Add(nxt + 1);
			tris.Add(nxt + 3);
			tris.Add(nxt + 2);
		}
		
		//IF YOU PASS EMPTY ARRAY, DERPS HAPPEN
		//BURN CITIES
		Mesh m = Mesh;
		m.Clear();
		// With no quads the mesh stays cleared rather than receiving empty arrays.
		if (tris.Count > 0)
		{
			m.vertices = verts.ToArray();
			m.uv = texCoords.ToArray();
			m.triangles = tris.ToArray();
		}

		if (backMat != null)
		{
			Texture2D backTex = GetBackTex(RealBackData, maxHp);
			backMat.mainTexture = backTex;
		}
		if (frontMat != null)
		{
			Texture2D frontTex = GetBackTex(RealFrontData, maxHp);
			// The foreground renderer is turned off when no foreground texture fits the max HP.
			if (frontTex == null)
			{
				_foreground.enabled = false;
			}
			else
			{
				_foreground.enabled = true;
				frontMat.mainTexture = frontTex;
			}
		}
	}
	
	//no pad haha
	private UnityEngine.Vector2 bounds;
	public Vector2 Size
	{
		get
		{
			// Size rebuilds lazily, so it reflects a max HP set earlier in the same frame.
			if (shouldRebuild)
			{
				Rebuild();
			}
			return bounds;
		}
	}
	
	public Vector2 ScaledSize
	{
		get
		{
			Vector3 scale = transform.localScale;
			Vector2 size = Size;
			size.x *= scale.x;
			size.y *= scale.y;
			return size;
		}
	}
	
	private List<Vector2> randAxes = new List<Vector2>();
	private BetterList<Vector3> verts = new BetterList<Vector3>();
	private BetterList<Vector2> texCoords = new BetterList<Vector2>();
	private BetterList<int> tris = new BetterList<int>();

	private static float SimpleRand(int x)
	{
		x = (x << 13) ^ x;
		// Integer hash: the masked value lies in [0, 2^31), and dividing by 2^30 and halving maps
		// it to [0, 1), the same for the same input.
		return (0.5f * ((((x * (x * x * 15731 + 789221)) + 1376312589) & 0x7FFFFFFF) / 1073741824.0f));
	}
	
	private void GetGridAxes(int n, out Vector2 X, out Vector2 Y)
	{
		//this argh
		while (randAxes.Count <= n * 2)
		{
			int i = randAxes.Count / 2;
			float r = SimpleRand(_rotationSeed + i);
			r = Mathf.Lerp(_rotRange.min, _rotRange.max, r);
			r *= Mathf.Deg2Rad;
			float cos = Mathf.Cos(r);
			float sin = Mathf.Sin(r);
			randAxes.Add(new Vector2(cos, sin));
			randAxes.Add(new Vector2(-sin, cos));
		}
		X = randAxes[n * 2];
		Y = randAxes[n * 2 + 1];
	}

	private void Update()
	{
		float hp = currentHp;
		if (_changeSpeed <= 0.0f)
		{
			currentHp = wantedHp;
		}
		else
		{
			// Moves at _changeSpeed HP per second; zero or less snaps straight to the target.
			currentHp = Mathf.MoveTowards(currentHp, wantedHp, Time.deltaTime * _changeSpeed);
		}
		// A rebuild happens only when the rounded-up HP changes. Example: 6.4 to 6.1 keeps ceiling
		// 7 and skips it, while 6.1 to 5.9 rebuilds.
		if (shouldRebuild || Mathf.CeilToInt(hp) != Mathf.CeilToInt(currentHp))
		{
			Rebuild();
		}
		if (_incMaxEffectObj != null && _incMaxEffectObj.activeInHierarchy)
		{
			var anim = _incMaxEffectObj.GetComponent<Animation>();
			if (anim != null && !anim.isPlaying)
			{
				_incMaxEffectObj.SetActive(false);
			}
		}
	}
	
	[SerializeField]
	private GameObject _incMaxEffectObj;
}
