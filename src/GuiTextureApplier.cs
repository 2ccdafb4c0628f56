/*
 * Shows a content texture on a renderer through its own material instance, falling back to
 * _default or hiding the renderer.
 */
using UnityEngine;

public class GuiTextureApplier : GuiContentApplier
{
	[SerializeField]
	private Renderer _renderer;

	[SerializeField]
	private Texture2D _default;

	private Material mat;
	private Material Mat { get {
			if (mat == null)
				mat = _renderer.material;
			return mat;
		} }

	/// <summary>
	/// Renderer.material returns a per-renderer copy, so it is destroyed with this component.
	/// </summary>
	void OnDestroy() {
		if (mat != null)
			Destroy(mat);
	}

	protected override bool CanMatch (object data) {
		return true;
	}
	protected override void DoApply (object data) {
		Texture2D t = data as Texture2D;
		if (t == null) {
			// no data, use default?
			if (_default != null) {
				Mat.mainTexture = _default;
			} else {
				// or just hide
				_renderer.enabled = false;
			}
		} else {
			// good, we have it
			Mat.mainTexture = t;
			_renderer.enabled = true;
		}
	}
}
