/*
 * Shows a texture loaded by file name through a shared GuiFileTextureContext on the renderer's
 * material. It releases the previous texture before asking for the next one, which keeps the
 * context's reference counts balanced.
 */
using UnityEngine;

public class GuiFileTextureApplier : GuiContentApplier {
	[SerializeField]
	private Renderer _renderer;
	[SerializeField]
	private Texture2D _default;
	[SerializeField]
	private GuiFileTextureContext _context;

	private Texture2D current;
	private Material mat;
	/// <summary>
	/// Renderer.material gives a per-renderer material instance. It is created on first use and
	/// destroyed in OnDestroy.
	/// </summary>
	private Material Mat {
		get {
			if (mat == null) {
				mat = _renderer.material;
			}
			return mat;
		}
	}

	void OnDestroy() {
		if (mat != null) {
			Destroy(mat);
		}
	}
	/// <summary>
	/// Releasing on disable lets the context reuse the texture slot while this object is hidden.
	/// </summary>
	void OnDisable() {
		if (_context != null) {
			_context.ReleaseTexture(current);
		}
		current = null;
	}

	protected override bool CanMatch(object data) {
		return data is string;
	}
	protected override void DoApply(object data) {
		_context.ReleaseTexture(current);
		current = _context.GetFileTexture((string)data);
		// A file that fails to load falls back to _default. With no default set, the renderer is
		// hidden instead.
		if (current == null) {
			if (_default != null) {
				Mat.mainTexture = _default;
			} else {
				_renderer.enabled = false;
			}
		} else {
			Mat.mainTexture = current;
			_renderer.enabled = true;
		}
	}
}
