using UnityEngine;

/// <summary>
/// A screen fade: which overlay fader plays it, its colours and times, and whether it centres on a
/// screen position.
/// </summary>
[PersistentScriptableObject]
public class FadeEffectData : ScriptableObject
{
	public string FaderName
	{
		get { return _faderName; }
	}

	public bool UseScreenPos
	{
		get { return _useScreenPos; }
	}

	public Color StartColor
	{
		get { return _startColor; }
	}

	public Color TargetColor
	{
		get { return _targetColor; }
	}

	public float FadeInTime
	{
		get { return _fadeInTime; }
	}

	public float FadeOutTime
	{
		get { return _fadeOutTime; }
	}

	[SerializeField]
	private string _faderName;

	[SerializeField]
	private bool _useScreenPos;

	[SerializeField]
	private Color _startColor = Color.black;

	[SerializeField]
	private Color _targetColor = Color.black;

	[SerializeField]
	private float _fadeInTime = 0.5f;

	[SerializeField]
	private float _fadeOutTime = 0.5f;
}
