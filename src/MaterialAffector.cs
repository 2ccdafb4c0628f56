/*
 * Layers prioritized colour and texture overrides from many callers onto a working material,
 * starting from a base material. AffectColor and AffectTexture return handles. Changing a handle's
 * colour or mix, or stopping it, only raises the owner's rebuild flag through SignalChange. Update
 * then recomputes everything from the base values, but only while that flag is set, and drops
 * stopped handles as it goes. Material hands out the base material while no overrides are
 * registered and the working one otherwise.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialColorer
{
	private MaterialAffector owner;
	private Color color;
	/// <summary>
	/// Lerp factor used by Update. 0 keeps the colour underneath and 1 replaces it; Color.Lerp
	/// clamps values outside that range.
	/// </summary>
	private float mu;
	private int prio;
	private bool isStopped;

	public MaterialColorer(MaterialAffector owner, Color color, int prio, float mu)
	{
		this.owner = owner;
		this.color = color;
		this.prio = prio;
		this.mu = mu;
	}

	public bool Stopped { get { return isStopped; } }
	public void Stop()
	{
		isStopped = true;
		owner.SignalChange();
	}

	public int Prio { get { return prio; } }
	public float Mu
	{
		get { return mu; }
		set { mu = value; owner.SignalChange(); }
	}
	public Color Color
	{
		get { return color; }
		set { color = value; owner.SignalChange(); }
	}
}
public class MaterialTexturer
{
	private MaterialAffector owner;
	private Texture2D texture;
	private string value;
	private int prio;
	private bool isStopped;
	
	public MaterialTexturer(MaterialAffector owner, Texture2D texture, string value, int prio)
	{
		this.owner = owner;
		this.prio = prio;

		this.texture = texture;
		this.value = value;
	}
	
	public bool Stopped { get { return isStopped; } }
	public void Stop()
	{
		isStopped = true;
		owner.SignalChange();
	}

	public int Prio { get { return prio; } }

	public Texture2D Texture { get { return texture; } }
	public string Value { get { return value; } }
}

public class MaterialAffector
{
	private Material realMat;
	private List<MaterialColorer> baseColorers = new List<MaterialColorer>();
	/// <summary>
	/// One list per texture property name, each sorted by descending priority.
	/// </summary>
	private List<KeyValuePair<string, List<MaterialTexturer>>> baseTexturers = new List<KeyValuePair<string, List<MaterialTexturer>>>();
	private Material baseMat;
	private string colorValue;
	private bool rebuild;

	public MaterialAffector(Material mat, Material baseMat, string colorValue)
	{
		this.realMat = mat;
		this.baseMat = baseMat;
		this.colorValue = colorValue;
	}

	/// <summary>
	/// Finds the list for a property name with a linear search. With add set, a missing name gets a
	/// new empty list; otherwise null is returned.
	/// </summary>
	private List<MaterialTexturer> GetTexturersForValue(string value, bool add)
	{
		for (int i = baseTexturers.Count-1; i >= 0; i--)
		{
			if (baseTexturers[i].Key == value)
			{
				return baseTexturers[i].Value;
			}
		}
		if (add)
		{
			List<MaterialTexturer> list = new List<MaterialTexturer>();
			baseTexturers.Add(new KeyValuePair<string,List<MaterialTexturer>>(value, list));
			return list;
		}
		return null;
	}
	public void SignalChange()
	{
		rebuild = true;
	}
	public MaterialColorer AffectColor(Color color, int prio, float mu)
	{
		rebuild = true;
		MaterialColorer rv = new MaterialColorer(this, color, prio, mu);
		// Keeps the list sorted by descending priority. A handle goes before the first one with
		// strictly lower priority, so equal priorities keep insertion order. For example, [5,3]
		// plus 4 gives [5,4,3], and [5,3] plus 3 gives [5,3,3new].
		for (int i = 0; i < baseColorers.Count; i++)
		{
			if (prio > baseColorers[i].Prio)
			{
				baseColorers.Insert(i, rv);
				return rv;
			}
		}
		baseColorers.Add(rv);
		return rv;
	}
	public MaterialTexturer AffectTexture(Texture2D tex, string value, int prio)
	{
		rebuild = true;
		MaterialTexturer rv = new MaterialTexturer(this, tex, value, prio);
		List<MaterialTexturer> texs = GetTexturersForValue(value, true);
		for (int i = 0; i < texs.Count; i++)
		{
			if (prio > texs[i].Prio)
			{
				texs.Insert(i, rv);
				return rv;
			}
		}
		texs.Add(rv);
		return rv;
	}
	/// <summary>
	/// Writes base values back for the colour and for every texture key touched so far, then
	/// forgets all handles without marking them stopped.
	/// </summary>
	public void Reset()
	{
		if (!string.IsNullOrEmpty(colorValue))
		{
			realMat.SetColor(colorValue, baseMat.GetColor(colorValue));
		}
		for (int i = baseTexturers.Count-1; i >= 0; i--)
		{
			string key = baseTexturers[i].Key;
			realMat.SetTexture(key, baseMat.GetTexture(key));
		}
		baseColorers.Clear();
		baseTexturers.Clear();
	}

	public bool NeedsUpdate { get { return rebuild; } }
	/// <summary>
	/// Stopped handles still count here until the next Update removes them.
	/// </summary>
	public bool IsEmpty { get { return baseColorers.Count == 0 && baseTexturers.Count == 0; } }
	public Material Material
	{
		get { return (baseColorers.Count == 0 && baseTexturers.Count == 0 ? baseMat : realMat); }
	}

	public void Update()
	{
		if (!rebuild)
		{
			return;
		}
		rebuild = false;

		if (!string.IsNullOrEmpty(colorValue))
		{
			Color current = baseMat.GetColor(colorValue);
			// Walks from the lowest priority up to index 0, so higher priorities blend last and
			// dominate. Example: base red, then blue at mu 0.5 gives purple, then the top handle
			// white at mu 1 gives white. Walking backward also keeps RemoveAt from shifting
			// entries that are still unvisited.
			for (int i = baseColorers.Count-1; i >= 0; i--)
			{
				MaterialColorer c = baseColorers[i];
				if (c.Stopped)
				{
					baseColorers.RemoveAt(i);
					continue;
				}
				current = Color.Lerp(current, c.Color, c.Mu);
			}
			realMat.SetColor(colorValue, current);
		}

		for (int i = baseTexturers.Count-1; i >= 0; i--)
		{
			string key = baseTexturers[i].Key;
			Texture current = baseMat.GetTexture(key);
			List<MaterialTexturer> list = baseTexturers[i].Value;
			for (int j = list.Count-1; j >= 0; j--)
			{
				MaterialTexturer t = list[j];
				if (t.Stopped)
				{
					list.RemoveAt(j);
					continue;
				}
				// The final assignment comes from index 0, the highest-priority texture.
				current = t.Texture;
			}
			// The base texture is still written below, so removing the last texturer of a key
			// restores the original.
			if (list.Count == 0)
			{
				baseTexturers.RemoveAt(i);
			}
			realMat.SetTexture(key, current);
		}
	}
}
