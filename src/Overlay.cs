/*
 * Renders a texture camera into a screen-sized RenderTexture and shows it on a mesh stretched over
 * the main camera's orthographic view. Start checks the quality level and switches the overlay off
 * below _minQualitySetting or without render texture support. Otherwise the texture is created
 * lazily and bound as the mesh material's main texture and the texture camera's target. Textures
 * from other Overlays can be bound to extra samplers. The texture and the material copy are
 * destroyed with this component.
 */
using System;
using UnityEngine;

public class Overlay : MonoBehaviour
{
	public RenderTexture Texture
	{
		get
		{
			if (this.texture == null)
			{
				int num;
				int num2;
				// Without full non-power-of-two support, the size is rounded up to powers of two
				// and _scale is ignored; for example, 1920×1080 becomes 2048×2048.
				if (SystemInfo.npotSupport != NPOTSupport.Full)
				{
					num = Mathf.NextPowerOfTwo(Screen.width);
					num2 = Mathf.NextPowerOfTwo(Screen.height);
				}
				else
				{
					float num3 = this._scale;
					// Below _minQualityForScale the texture renders at full screen size; above it,
					// for example, _scale 0.5 at 1280×720 gives 640×360.
					if (QualitySettings.GetQualityLevel() < this._minQualityForScale)
					{
						num3 = 1f;
					}
					num = (int)((float)Screen.width * num3);
					num2 = (int)((float)Screen.height * num3);
				}
				this.texture = new RenderTexture(num, num2, 32);
				this.texture.filterMode = this._filter;
				this.texture.Create();
			}
			return this.texture;
		}
	}

	private void SetupTexture()
	{
		if (this._camera == null)
		{
			return;
		}
		if (Application.isPlaying)
		{
			if (!SystemInfo.supportsRenderTextures)
			{
				this.DisableCamera();
				return;
			}
			if (this._mesh != null)
			{
				if (this.mat == null)
				{
					// Reading .material gives this renderer its own material instance, which
					// OnDestroy then frees.
					this.mat = this._mesh.material;
				}
				this.mat.mainTexture = this.Texture;
				if (this._texCopies != null)
				{
					for (int i = this._texCopies.Length - 1; i >= 0; i--)
					{
						Overlay.TexCopy texCopy = this._texCopies[i];
						if (texCopy.src != null)
						{
							// Reading src.Texture creates the other overlay's texture if it does
							// not exist yet.
							this.mat.SetTexture(texCopy.sampler, texCopy.src.Texture);
						}
					}
				}
			}
			if (this._texCamera != null)
			{
				float aspect = this._texCamera.aspect;
				this._texCamera.targetTexture = this.Texture;
				this._texCamera.aspect = aspect;
			}
		}
	}

	private void DisableCamera()
	{
		if (this._texCamera != null)
		{
			this._texCamera.targetTexture = null;
			// With no target texture, a solid-color clear would paint over what earlier cameras
			// drew, so it is changed to a depth-only clear.
			if (this._texCamera.clearFlags == CameraClearFlags.SolidColor)
			{
				this._texCamera.clearFlags = CameraClearFlags.Depth;
			}
		}
		base.enabled = false;
		if (this._mesh != null)
		{
			this._mesh.enabled = false;
		}
	}

	private void Start()
	{
		int qualityLevel = QualitySettings.GetQualityLevel();
		if (qualityLevel >= this._minQualitySetting)
		{
			this.SetupTexture();
		}
		else
		{
			this.DisableCamera();
		}
	}

	private void OnDestroy()
	{
		if (this.texture != null)
		{
			UnityEngine.Object.DestroyImmediate(this.texture);
		}
		if (this.mat != null)
		{
			UnityEngine.Object.DestroyImmediate(this.mat);
		}
	}

	private void Update()
	{
		if (this._camera != null)
		{
			// Scales this object to the orthographic view: the height is twice the size and the
			// width is the aspect times the height. For example, size 5 at aspect 16/9 gives about
			// 17.8 × 10.
			float num = this._camera.orthographicSize * 2f;
			float aspect = this._camera.aspect;
			base.transform.localScale = new Vector3(aspect * num, num, 1f);
			// A render texture can lose its contents while running; IsCreated turns false and the
			// texture is created again.
			if (this.texture != null && !this.texture.IsCreated())
			{
				Debug.LogWarning(base.name + " lost render texture; recreating");
				this.texture.Create();
			}
		}
	}

	[SerializeField]
	private Camera _camera;

	[SerializeField]
	private Camera _texCamera;

	[SerializeField]
	private MeshRenderer _mesh;

	[SerializeField]
	private FilterMode _filter;

	[SerializeField]
	private int _minQualitySetting;

	[SerializeField]
	private int _minQualityForScale;

	[SerializeField]
	private Overlay.TexCopy[] _texCopies;

	private RenderTexture texture;

	private Material mat;

	[SerializeField]
	private float _scale = 1f;

	[Serializable]
	public class TexCopy
	{
		public string sampler;

		public Overlay src;
	}
}
