using UnityEngine;

/// <summary>
/// A sound asset: the clip to play with its own volume and pitch, which scale those of the sound
/// that plays it.
/// </summary>
public class SoundClip : ScriptableObject
{
	[SerializeField]
	private AudioClip _clip;
	[SerializeField]
	private float _volume = 1f;
	[SerializeField]
	private float _pitch = 1f;

	public AudioClip Clip
	{
		get { return _clip; }
	}

	public float Volume
	{
		get { return _volume; }
	}

	public float Pitch
	{
		get { return _pitch; }
	}
}
