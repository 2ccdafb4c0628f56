using UnityEngine;

/// <summary>
/// How a screen fade looks: which overlay fader runs it, its colours and its times. FadeOutTime is
/// the time the scene takes to fade out (the overlay fading in), FadeInTime the way back.
/// </summary>
[PersistentScriptableObject]
public class FadeEffectData : ScriptableObject
{
	[SerializeField]
	private string _faderName;
	[SerializeField]
	private bool _useScreenPos;
	[SerializeField]
	private Color _startColor = new Color(0f, 0f, 0f, 0f);
	[SerializeField]
	private Color _targetColor = Color.black;
	[SerializeField]
	private float _fadeInTime = 0.5f;
	[SerializeField]
	private float _fadeOutTime = 0.5f;

	public string FaderName { get { return _faderName; } }
	public bool UseScreenPos { get { return _useScreenPos; } }
	public Color StartColor { get { return _startColor; } }
	public Color TargetColor { get { return _targetColor; } }
	public float FadeInTime { get { return _fadeInTime; } }
	public float FadeOutTime { get { return _fadeOutTime; } }
}
