using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays the game's sound effects. One instance lives on the system root, kept across scene loads,
/// as MusicPlayer does for music.
/// </summary>
public class SoundPlayer : MonoBehaviour
{
	private static SoundPlayer instance = null;
	public static SoundPlayer Instance
	{
		get
		{
			if (instance == null)
			{
				instance = SystemRoot.FindOrMakeSystemObject<SoundPlayer>("SoundPlayer");
				GameObject.DontDestroyOnLoad(instance);
			}
			return instance;
		}
	}

	private float soundVolume = 1f;

	public float SoundVolume
	{
		get { return soundVolume; }
		set { soundVolume = Mathf.Clamp01(value); }
	}

	/// <summary>
	/// Takes the effect volume saved under "soundVol" in the sound settings, the way the music
	/// volume is kept under "musicVol".
	/// </summary>
	public void Load(IDataSaver saver)
	{
		if (saver.HasData("soundVol"))
			SoundVolume = saver.LoadFloat("soundVol");
	}

	/// <summary>
	/// Sources lent to the sounds playing on them. Sources are made under this object as needed
	/// and kept for reuse.
	/// </summary>
	private Dictionary<AudioSource, ISound> usedSources = new Dictionary<AudioSource, ISound>();
	private List<AudioSource> freeSources = new List<AudioSource>();
	private List<TransformSound> transformSounds = new List<TransformSound>();

	public ISound CreateSound(SoundClip clip, bool play, object ctx)
	{
		ISound snd = new Sound.BasicSound(this, clip, ctx);
		if (play)
			snd.Play();
		return snd;
	}

	public void PlayPositionedSound(SoundClip clip, Vector3 pos, object ctx)
	{
		ISound snd = new Sound.BasicSound(this, clip, ctx);
		snd.Play();
		snd.SetPosition(pos);
	}

	public ISound CreateTransformSound(SoundClip clip, Transform target, bool play, object ctx)
	{
		ISound snd = new Sound.TransformingSound(this, clip, target, ctx);
		if (play)
			snd.Play();
		return snd;
	}

	public AudioSource GetFreeSource(ISound user)
	{
		AudioSource src;
		if (freeSources.Count > 0)
		{
			src = freeSources[freeSources.Count - 1];
			freeSources.RemoveAt(freeSources.Count - 1);
		}
		else
		{
			GameObject ob = new GameObject("SoundSource");
			ob.transform.parent = transform;
			src = ob.AddComponent<AudioSource>();
			src.playOnAwake = false;
		}
		usedSources[src] = user;
		return src;
	}

	public void ReleaseSource(AudioSource src)
	{
		if (usedSources.Remove(src))
			freeSources.Add(src);
	}

	public TransformSound GetFreeTransformSound()
	{
		for (int i = 0; i < transformSounds.Count; i++)
		{
			if (transformSounds[i].IsFree)
				return transformSounds[i];
		}
		TransformSound follower = gameObject.AddComponent<TransformSound>();
		follower.Free();
		transformSounds.Add(follower);
		return follower;
	}

	/// <summary>
	/// Takes back the sources whose sounds have finished.
	/// </summary>
	void LateUpdate()
	{
		List<AudioSource> done = null;
		foreach (KeyValuePair<AudioSource, ISound> used in usedSources)
		{
			if (!used.Key.isPlaying && used.Value.FreeSource(used.Key, false))
			{
				if (done == null)
					done = new List<AudioSource>();
				done.Add(used.Key);
			}
		}
		if (done != null)
			for (int i = 0; i < done.Count; i++)
				ReleaseSource(done[i]);
	}
}
