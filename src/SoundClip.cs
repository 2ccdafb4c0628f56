using UnityEngine;

/// <summary>
/// A sound effect asset: one or more clips, one picked at random each time it plays, with the volume
/// and pitch to play it at.
/// </summary>
[PersistentScriptableObject]
public class SoundClip : ScriptableObject
{
	[SerializeField]
	private AudioClip[] _clips;
	[SerializeField]
	private float _volume = 1f;
	[SerializeField]
	private float _pitch = 1f;
	[SerializeField]
	private bool _loop;

	public float Volume
	{
		get { return _volume; }
	}

	public float Pitch
	{
		get { return _pitch; }
	}

	public bool Loop
	{
		get { return _loop; }
	}

	/// <summary>
	/// One of the clips, or null when there are none.
	/// </summary>
	public AudioClip PickClip()
	{
		if (_clips == null || _clips.Length == 0)
			return null;
		return _clips[Random.Range(0, _clips.Length)];
	}
}
