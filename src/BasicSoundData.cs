using UnityEngine;

/// <summary>
/// The state behind one sound: its clip, context, volume and pitch, and the source the player lent
/// it while it plays. The source goes back to the player when the sound stops or is freed.
/// </summary>
public class BasicSoundData
{
	public SoundClip clip;
	public object sndContext;
	public AudioSource source;

	private float volume;
	private float pitch;
	private bool paused;

	public BasicSoundData(float volume, float pitch)
	{
		this.volume = volume;
		this.pitch = pitch;
	}

	/// <summary>
	/// Takes a source from the owner and starts the clip, or goes on after a pause. Queued after
	/// another sound, it starts when that one's clip ends.
	/// </summary>
	public void Play(ISound self, SoundPlayer owner, ISound queueAfter)
	{
		if (clip == null || clip.Clip == null)
			return;
		if (source != null && paused)
		{
			paused = false;
			source.Play();
			return;
		}
		if (source == null)
			source = owner.GetFreeSource(self);
		if (source == null)
			return;
		paused = false;
		source.clip = clip.Clip;
		Apply(owner);
		if (queueAfter != null && queueAfter.IsPlaying)
			source.PlayDelayed(queueAfter.ClipLength - queueAfter.CurrentTime);
		else
			source.Play();
	}

	public void Pause()
	{
		if (source != null)
		{
			paused = true;
			source.Pause();
		}
	}

	public void Stop(SoundPlayer owner)
	{
		if (source != null)
		{
			AudioSource src = source;
			source = null;
			paused = false;
			src.Stop();
			owner.ReleaseSource(src);
		}
	}

	/// <summary>
	/// Gives up the source when forced or when it no longer plays; a paused sound keeps it.
	/// </summary>
	public bool FreeSource(AudioSource src, bool forced)
	{
		if (src != source)
			return true;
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

	private void Apply(SoundPlayer owner)
	{
		source.volume = volume * clip.Volume * owner.SoundVolume;
		source.pitch = pitch * clip.Pitch;
	}

	public float Volume
	{
		get { return volume; }
		set
		{
			volume = value;
			if (source != null)
				source.volume = volume * clip.Volume * SoundPlayer.Instance.SoundVolume;
		}
	}

	public float Pitch
	{
		get { return pitch; }
		set
		{
			pitch = value;
			if (source != null)
				source.pitch = pitch * clip.Pitch;
		}
	}

	public float CurrentTime
	{
		get { return source != null ? source.time : 0f; }
	}

	public float ClipLength
	{
		get { return clip != null && clip.Clip != null ? clip.Clip.length : 0f; }
	}

	public bool IsPlaying
	{
		get { return source != null && source.isPlaying; }
	}
}
