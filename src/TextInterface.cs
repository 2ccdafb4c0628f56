/*
 * Writes one text to a TextMesh, a BetterTextMesh and extra TextMeshes. StringText also applies
 * the string's own scale and font. The first call records each mesh's original scale and renderer,
 * plus a base font and material. Later calls scale from those originals, so scales do not
 * compound. The renderer material is swapped only when the font changes.
 */
using UnityEngine;

public class TextInterface : MonoBehaviour
{
	[SerializeField] TextMesh _text;
	[SerializeField] BetterTextMesh _betterText;
	[SerializeField] TextMesh[] _moreTexts;

	/// <summary>
	/// Slot 0 belongs to _text and slot i+1 to _moreTexts[i].
	/// </summary>
	Vector3[] baseScales;
	Renderer[] baseRenderers;
	Material baseMat;
	Font baseFont;
	Font currFont;

	void SetupScales()
	{
		if (baseScales == null)
		{
			// One extra slot is always kept for _text, even when it is null.
			var len = ( _moreTexts != null ? _moreTexts.Length : 0 );
			baseScales = new Vector3[1+len];
			baseRenderers = new Renderer[1+len];
			if ( _text != null )
			{
				baseScales[0] = _text.transform.localScale;
				baseRenderers[0] = _text.GetComponent<Renderer>();
				baseFont = _text.font;
				baseMat = baseRenderers[0].sharedMaterial;
			}
			if ( _moreTexts != null )
			{
				for ( int i = 0; i < _moreTexts.Length; i++ )
				{
					var t = _moreTexts[i];
					if ( t != null )
					{
						int ind = i+1;
						baseScales[ind] = t.transform.localScale;
						baseRenderers[ind] = t.GetComponent<Renderer>();
						// The first mesh found supplies the base font and material.
						if ( baseFont == null ) baseFont = t.font;
						if ( baseMat == null ) baseMat = baseRenderers[ind].sharedMaterial;
					}
				}
			}
			currFont = baseFont;
		}
	}

	public string Text
	{
		get
		{
			// Reading prefers _text, then the BetterTextMesh.
			if ( _text != null )
			{
				return _text.text;
			}
			if ( _betterText != null )
			{
				return _betterText.Text;
			}
			return null;
		}
		set
		{
			if ( _text != null )
			{
				_text.text = value;
			}
			if ( _betterText != null )
			{
				_betterText.Text = value;
			}
			if ( _moreTexts != null )
			{
				for ( int i = _moreTexts.Length-1; i >= 0; i-- )
				{
					var t = _moreTexts[i];
					if ( t != null )
					{
						t.text = value;
					}
				}
			}
		}
	}

	static void Apply( StringHolder.OutString str, TextMesh mesh, Vector3 scale, Renderer renderer, Font font, Material mat )
	{
		// Multiplies the recorded base scale. For example, base (2,2,1) with string scale (0.5,1)
		// gives (1,2,1).
		scale.x *= str.scale.x;
		scale.y *= str.scale.y;
		mesh.transform.localScale = scale;
		mesh.text = str.text;
		mesh.font = font;
		// A null material leaves the renderer's material unchanged.
		if ( mat != null )
		{
			renderer.sharedMaterial = mat;
		}
	}

	public StringHolder.OutString StringText
	{
		set
		{
			if ( _betterText != null )
			{
				_betterText.StringText = value;
			}
			if ( _moreTexts != null || _text != null )
			{
				SetupScales();
				var newFont = ( value.font ?? baseFont );
				Material newMat = null;
				// A material is picked only when the requested font differs from the last one
				// applied. The base font gets its recorded material and any other font is looked
				// up.
				if ( value.font != currFont )
				{
					if ( value.font == baseFont ) newMat = baseMat;
					else newMat = FontMaterialMap.LookupFontMaterial(newFont);
				}

				if ( _text != null ) Apply( value, _text, baseScales[0], baseRenderers[0], newFont, newMat );
				if ( _moreTexts != null )
				{
					for ( int i = 0; i < _moreTexts.Length; i++ )
					{
						if ( _moreTexts[i] == null ) continue;
						int ind = i+1;
						Apply( value, _moreTexts[i], baseScales[ind], baseRenderers[ind], newFont, newMat );
					}
				}

				currFont = newFont;
			}
		}
	}
}
