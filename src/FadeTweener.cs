/*
 * Tweens a renderer's material colour from a start colour to a target colour as the base tweener
 * drives mu. It can also feed mu, the screen aspect and a screen position to named shader
 * properties. Awake takes the renderer's own material instance, which OnDestroy destroys.
 */
using UnityEngine;

public class FadeTweener : ObjectTweener
{
	[SerializeField]
	private Renderer _renderer;
	private Material mat;
	[SerializeField]
	private bool _startHidden = true;
	
	[SerializeField]
	private Color _startColor = Color.black;
	[SerializeField]
	private Color _targetColor = Color.black;
	
	[SerializeField]
	private string _shaderValue;

	[SerializeField]
	private string _shaderAspectName;
	[SerializeField]
	private string _screenParamsName;

	private Color start;
	private Color target;

	private Vector4 baseScreen;

	protected override void Awake()
	{
		base.Awake();
		mat = _renderer.material;
		if (_startHidden)
		{
			gameObject.SetActive(false);
		}

		if (!string.IsNullOrEmpty(_shaderAspectName))
		{
			float aspect = (float)Screen.width / (float)Screen.height;
			mat.SetFloat(_shaderAspectName, aspect);
		}

		if (!string.IsNullOrEmpty(_screenParamsName))
		{
			// Keeps the material's original vector so ResetScreenPos can restore it after
			// SetScreenPos.
			baseScreen = mat.GetVector(_screenParamsName);
		}
	}
	
	private void OnDestroy()
	{
		if (mat != null)
		{
			Destroy(mat);
		}
	}
	
	public void SetColors(Color start, Color target)
	{
		_startColor = start;
		_targetColor = target;
		_startHidden = false;
		
		if (!string.IsNullOrEmpty(_shaderAspectName))
		{
			float aspect = (float)Screen.width / (float)Screen.height;
			mat.SetFloat(_shaderAspectName, aspect);
		}
	}
	
	public void SetScreenPos(Vector3 pos)
	{
		if (!string.IsNullOrEmpty(_screenParamsName))
		{
			mat.SetVector(_screenParamsName, new Vector4(pos.x, pos.y, pos.z, 0.0f));
		}
	}
	
	public void ResetScreenPos()
	{
		if (!string.IsNullOrEmpty(_screenParamsName))
		{
			mat.SetVector(_screenParamsName, baseScreen);
		}
	}

	protected override void UpdateTween(float dt, float mu, bool tweenIn)
	{
		// Linear blend: mu 0 gives _startColor, 1 gives _targetColor and 0.5 the midpoint.
		mat.color = _startColor + (_targetColor - _startColor) * mu;
		if (!string.IsNullOrEmpty(_shaderValue))
		{
			mat.SetFloat(_shaderValue, mu);
		}
	}
}
