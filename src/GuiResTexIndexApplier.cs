/*
 * Sets a named texture on a shared renderer, chosen by an integer index into a list of Resources
 * paths.
 */
using UnityEngine;

public class GuiResTexIndexApplier : GuiContentApplier {
	[SerializeField]
	private string _texName = "_MainTex";
	[SerializeField]
	private SharedRendererInterface _sharedRenderer;
	[SerializeField]
	private string[] _res;

   	private Texture2D baseTex;
 
   	/// <summary>
   	/// The base material's texture is cached here on the first call. DoApply reaches this only
   	/// after its own fallback check, so baseTex is available as a fallback from the second apply
   	/// on.
   	/// </summary>
   	private SharedRendererInterface GetRenderer() {
		if (baseTex == null) {
			Material mat = _sharedRenderer.BaseMat;
			baseTex = mat.GetTexture(_texName) as Texture2D;
		}
		return _sharedRenderer;
	}

	/// <summary>
	/// An out-of-range index or an empty path gives null rather than throwing.
	/// </summary>
	private Texture2D GetTexture(int index) {
		if (index >= 0 && index < _res.Length) {
			string str = _res[index];
			if (!string.IsNullOrEmpty(str)) {
				return Resources.Load<Texture2D>(str);
			}
		}
		return null;
	}

	protected override bool CanMatch(object data) {
		return data is int;
	}
	protected override void DoApply(object data) {
		Texture2D tex = GetTexture((int)data);
		// Falls back to the cached base texture. If there is none, the renderer is left unchanged.
		if (tex == null && baseTex != null) {
			tex = baseTex;
		}
		if (tex != null) {
			GetRenderer().SetTexture(_texName, tex);
		}
	}
}
