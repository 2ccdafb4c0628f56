/*
 * An asset that pairs fonts with materials, loaded once from Resources and shared through static
 * lookups. On the first material query, the serialized pairs are turned into a dictionary keyed by
 * font. A missing entry, a null material or a missing asset falls back to the font's own material.
 */
using UnityEngine;
using System.Collections.Generic;

[PersistentScriptableObject]
public class FontMaterialMap : ScriptableObject
{
	[System.Serializable]
	public class Data
	{
		public Font font;
		public Material material;
	}
	
	[SerializeField] private Data[] _data;
	
	private Dictionary<Font, Material> savedLookup = null;
	private bool isSetup = false;

	private Dictionary<Font, Material> GetLookup()
	{
		if(savedLookup == null || !isSetup)
		{
			isSetup = true;
			
			savedLookup = new Dictionary<Font, Material>(_data.Length);
			
			for(int i = 0; i < _data.Length; i++)
			{
				Data d = _data[i];
				// If a font appears twice, the later entry wins.
				savedLookup[d.font] = d.material;
			}
		}
		
		return savedLookup;
	}

	public Material GetMaterialForFont(Font font)
	{
		Material mat;
		if(GetLookup().TryGetValue(font, out mat) && mat != null)
			return mat;
		
		return font.material;
	}

	public Font GetFontByName(string name)
	{
		// Scans from the end so the last matching entry wins, as in the dictionary. Name matching
		// ignores case.
		for(int i = _data.Length - 1; i >= 0; i--)
		{
			Font f = _data[i].font;
			if(f.name.Equals(name, System.StringComparison.OrdinalIgnoreCase))
				return f;
		}
		
		return null;
	}

	private static FontMaterialMap loadedMap = null;
	
	private static FontMaterialMap GetLoadedMap()
	{
		// If the asset is absent this stays null, and the load is tried again on each lookup.
		if(loadedMap == null)
			loadedMap = Resources.Load<FontMaterialMap>("FontMaterialMap");
		
		return loadedMap;
	}
	
	public static Material LookupFontMaterial(Font font)
	{
		FontMaterialMap map = GetLoadedMap();
		if(map != null)
			return map.GetMaterialForFont(font);
		
		return font.material;
	}
	
	public static Font LookupFont(string name)
	{
		FontMaterialMap map = GetLoadedMap();
		if(map != null)
			return map.GetFontByName(name);
		
		return null;
	}
}
