/*
 * Shows a text key, resolved through a TextLoader's strings, on a TextMesh or BetterTextMesh on
 * the same object. It writes graphics only while playing and when _dontApply is off. Setup records
 * the starting scale, font and text components once. UpdateGraphics then builds the full string,
 * swaps the font and its material, and rescales from that starting scale. Strings are fetched from
 * the loader on first use, replaced whenever the loader raises OnUpdated, and redrawn with the
 * last variables. Without a loader the key itself is used as the text.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Ittle 2/Text/Config string")]
[ExecuteInEditMode]
public class ConfigString : MonoBehaviour
{
	[SerializeField]
	private TextLoader _texts;
	[SerializeField]
	private string _string;

	[SerializeField]
	private bool _dontApply = false;
	
	/// <summary>
	/// Variables from the latest SetVars, reused by Awake and TextUpdated so substitutions survive
	/// a text reload.
	/// </summary>
	private Dictionary<string, string> lastVars = null;
	private StringHolder savedStrings = null;
	
	/// <summary>
	/// Recorded once in Setup; each update multiplies from this value, so repeated updates never
	/// compound the scale.
	/// </summary>
	private Vector3 baseScale;
	private TextMesh mesh;
	private Font baseFont;
	private BetterTextMesh bmesh;

	private Renderer savedRenderer = null;
	private Material baseMat = null;

	private bool isSetup = false;

	void Awake()
	{
		Setup();

		if(ShouldApplyGfx && !string.IsNullOrEmpty(_string))
			UpdateGraphics(lastVars);

		if(_texts != null)
			_texts.OnUpdated += TextUpdated;
	}
	
	void OnDestroy()
	{
		if(_texts != null)
			_texts.OnUpdated -= TextUpdated;
	}

	private StringHolder CurrentStrings
	{
		get
		{
			// Fetched at most once from the loader; after that only TextUpdated replaces the
			// cached holder.
			if(savedStrings == null && _texts != null)
				savedStrings = _texts.GetStrings();
			
			return savedStrings;
		}
	}
	
	public string GetString()
	{
		StringHolder strings = CurrentStrings;
		if(strings != null)
			return strings.GetString(_string);
		else
			return _string;
	}

	public void SetString(string str)
	{
		_string = str;

		if(ShouldApplyGfx)
			UpdateGraphics();
	}
	
	public void SetVars(Dictionary<string, string> vars)
	{
		lastVars = vars;

		if(ShouldApplyGfx)
			UpdateGraphics(vars);
	}
	
	public StringHolder.OutString GetFullString(Dictionary<string, string> vars = null)
	{
		StringHolder strings = CurrentStrings;
		if(strings != null)
			return strings.GetFullString(_string, vars);
		else
			return new StringHolder.OutString(_string);
	}
	
	public StringHolder.OutString GetFullString(string forString, Dictionary<string, string> vars = null)
	{
		// A null or empty key falls back to this component's own key.
		if(string.IsNullOrEmpty(forString))
			return GetFullString(vars);

		StringHolder strings = CurrentStrings;
		if(strings != null)
			return strings.GetFullString(forString, vars);
		else
			return new StringHolder.OutString(forString);
	}
	
	public string GetString(Dictionary<string, string> vars)
	{
		StringHolder strings = CurrentStrings;
		if(strings != null)
			return strings.GetString(_string, vars);
		else
			return _string;
	}

	/// <summary>
	/// The first call also records the renderer's current material as the base material restored
	/// for the base font.
	/// </summary>
	Renderer Renderer()
	{
		if(savedRenderer == null)
		{
			savedRenderer = GetComponent<Renderer>();
			if(savedRenderer != null)
				baseMat = savedRenderer.sharedMaterial;
		}
		
		return savedRenderer;
	}

	void UpdateGraphics(Dictionary<string, string> vars = null)
	{
		if(!isSetup)
			Setup();

		StringHolder.OutString outStr = GetFullString(vars);
		bool scaleGfx = false;

		if(mesh != null)
		{
			Font oldFont = mesh.font;
			// The font named by the string wins; with none, the font recorded in Setup is
			// restored.
			mesh.font = outStr.font ?? baseFont;
			mesh.text = outStr.text;

			// The material only changes with the font. Renderer() runs before any material is
			// assigned, so baseMat captures the original material.
			if(oldFont != mesh.font)
			{
				Renderer r = Renderer(); // Auto-sets the base material
				
				if(r != null)
				{
					if(mesh.font == baseFont)
						r.sharedMaterial = baseMat;
					else
						r.sharedMaterial = FontMaterialMap.LookupFontMaterial(mesh.font);
				}
			}
			
			scaleGfx = true;
		}
		
		if(bmesh != null)
		{
			bmesh.StringText = outStr;
			// With a BetterTextMesh present, the string's scale is not applied and the transform
			// goes back to the base scale.
			scaleGfx = false;
		}
		
		Vector3 scale = baseScale;
		
		if(scaleGfx)
		{
			// Only x and y are scaled. For example, a base scale of (2, 2, 1) with a string scale
			// of (0.5, 1) gives (1, 2, 1).
			scale.x *= outStr.scale.x;
			scale.y *= outStr.scale.y;
		}

		transform.localScale = scale;
	}

	/// <summary>
	/// False in edit mode, so an editor instance never changes text, fonts or scale.
	/// </summary>
	private bool ShouldApplyGfx { get { return Application.isPlaying && !_dontApply; } }

	private void Setup()
	{
		if(!isSetup)
		{
			isSetup = true;

			baseScale = transform.localScale;

			// Outside play mode the mesh references stay null, and Setup will not look them up
			// again.
			if(ShouldApplyGfx)
			{
				mesh = GetComponent<TextMesh>();
				if(mesh != null)
					baseFont = mesh.font;
				
				bmesh = GetComponent<BetterTextMesh>();
			}
		}
	}

	void TextUpdated(TextLoader texts, StringHolder strings)
	{
		savedStrings = strings;
		
		if(ShouldApplyGfx && !string.IsNullOrEmpty(_string))
			UpdateGraphics(lastVars);
	}
}
