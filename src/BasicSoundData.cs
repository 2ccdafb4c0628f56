using UnityEngine;

/// <summary>
/// What a playing sound holds: its clip, its context, and the source SoundPlayer lent it. The sound
/// keeps the source until it is stopped or gives it back through FreeSource.
/// </summary>
public class BasicSoundData
{
	public SoundClip clip;
	public object sndContext;
	public AudioSource source;

	private float volume;
	private float pitch;
	private bool paused;
	private SoundPlayer player;

	public BasicSoundData(float volume, float pitch)
	{
		this.volume = volume;
		this.pitch = pitch;
	}

	/// <summary>
	/// Takes a source from the owner (keeping one it already has) and plays the clip on it. With a
	/// sound to queue after, the clip starts when that one is done.
	/// </summary>
	public void Play(ISound self, SoundPlayer owner, ISound queueAfter)
	{
		if (clip == null)
			return;

		player = owner;
		if (source == null)
			source = owner.GetSource(self);
		if (source == null)
			return;

		paused = false;
		source.clip = clip.PickClip();
		source.loop = clip.Loop;
		ApplyVolume();
		source.pitch = pitch * clip.Pitch;

		if (queueAfter != null && queueAfter.IsPlaying)
			source.PlayDelayed(Mathf.Max(0f, queueAfter.ClipLength - queueAfter.CurrentTime));
		else
			source.Play();
	}

	public void Pause()
	{
		if (source != null && source.isPlaying)
		{
			source.Pause();
			paused = true;
		}
	}

	public void Stop(SoundPlayer owner)
	{
		if (source == null)
			return;
		source.Stop();
		owner.ReturnSource(source);
		source = null;
		paused = false;
	}

	/// <summary>
	/// Gives the source back when asked to, or when the sound is over (not playing and not paused).
	/// </summary>
	public bool FreeSource(AudioSource src, bool forced)
	{
		if (src != source)
			return false;
		if (!forced && (paused || source.isPlaying))
			return false;
		source.Stop();
		source = null;
		paused = false;
		return true;
	}

	public void SetPos(Vector3 pos)
	{
		if (source != null)
			source.transform.position = pos;
	}

	private void ApplyVolume()
	{
		if (source != null && clip != null)
			source.volume = volume * clip.Volume * player.SoundVolume;
	}

	public float Volume
	{
		get { return volume; }
		set
		{
			volume = value;
			ApplyVolume();
		}
	}

	public float Pitch
	{
		get { return pitch; }
		set
		{
			pitch = value;
			if (source != null && clip != null)
				source.pitch = pitch * clip.Pitch;
		}
	}

	public float CurrentTime
	{
		get { return source != null ? source.time : 0f; }
	}

	public float ClipLength
	{
		get { return source != null && source.clip != null ? source.clip.length : 0f; }
	}

	public bool IsPlaying
	{
		get { return source != null && source.isPlaying; }
	}
}
