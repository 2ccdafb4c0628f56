using System.Collections.Generic;
using UnityEngine;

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

	[SerializeField]
	private int _sourceCount = 24;
	[SerializeField]
	private int _transformSoundCount = 8;

	/// <summary>
	/// The channel volumes of the main mixer, from the shipped SoundPlayerData; sounds play on the
	/// "sound" channel.
	/// </summary>
	private SoundPlayerData.State settings;

	/// <summary>
	/// Each source sits on its own child object, so a positioned sound can move it. A lent source
	/// maps to the sound that holds it; the order of lending is kept so the oldest goes first when
	/// every source is busy.
	/// </summary>
	private List<AudioSource> sources = new List<AudioSource>();
	private Dictionary<AudioSource, ISound> lent = new Dictionary<AudioSource, ISound>();
	private List<AudioSource> lendOrder = new List<AudioSource>();
	private List<TransformSound> transformSounds = new List<TransformSound>();

	private void Awake()
	{
		settings = Resources.Load<SoundPlayerData>("SoundPlayerData").MakeState();
		settings.ResetChannels();
		for (int i = 0; i < _sourceCount; i++)
		{
			GameObject obj = new GameObject("Source" + i);
			obj.transform.parent = transform;
			AudioSource src = obj.AddComponent<AudioSource>();
			src.playOnAwake = false;
			sources.Add(src);
		}
		for (int i = 0; i < _transformSoundCount; i++)
		{
			TransformSound follower = gameObject.AddComponent<TransformSound>();
			follower.Free();
			transformSounds.Add(follower);
		}
	}

	/// <summary>
	/// Lends a source to a sound: a free one, else one whose sound is over, else the one lent
	/// longest ago, taken from its sound by force.
	/// </summary>
	public AudioSource GetSource(ISound sound)
	{
		AudioSource src = null;
		for (int i = 0; i < sources.Count && src == null; i++)
		{
			if (!lent.ContainsKey(sources[i]))
				src = sources[i];
		}
		for (int i = 0; i < lendOrder.Count && src == null; i++)
		{
			if (lent[lendOrder[i]].FreeSource(lendOrder[i], false))
				src = lendOrder[i];
		}
		if (src == null && lendOrder.Count > 0)
		{
			src = lendOrder[0];
			lent[src].FreeSource(src, true);
		}
		if (src == null)
			return null;

		lendOrder.Remove(src);
		lendOrder.Add(src);
		lent[src] = sound;
		src.transform.localPosition = Vector3.zero;
		return src;
	}

	public void ReturnSource(AudioSource src)
	{
		lent.Remove(src);
		lendOrder.Remove(src);
	}

	public TransformSound GetFreeTransformSound()
	{
		for (int i = 0; i < transformSounds.Count; i++)
		{
			if (transformSounds[i].IsFree)
				return transformSounds[i];
		}
		return null;
	}

	public ISound CreateSound(SoundClip clip, bool play = true, object ctx = null)
	{
		ISound sound = new Sound.BasicSound(this, clip, ctx);
		if (play)
			sound.Play();
		return sound;
	}

	public ISound PlayPositionedSound(SoundClip clip, Vector3 pos, object ctx = null)
	{
		ISound sound = new Sound.BasicSound(this, clip, ctx);
		sound.Play();
		sound.SetPosition(pos);
		return sound;
	}

	public ISound CreateTransformSound(SoundClip clip, Transform target, bool play, object ctx)
	{
		ISound sound = new Sound.TransformingSound(this, clip, target, ctx);
		if (play)
			sound.Play();
		return sound;
	}

	public float SoundVolume
	{
		get { return settings.GetChannelVolume("sound"); }
		set { settings.SetChannelVolume("sound", Mathf.Clamp01(value)); }
	}

	/// <summary>
	/// Sets the mixer's sound channel to the effect volume saved under "soundVol" in the sound
	/// settings, the way the music volume is kept under "musicVol".
	/// </summary>
	public void Load(IDataSaver saver)
	{
		if (saver.HasData("soundVol"))
			SoundVolume = saver.LoadFloat("soundVol");
	}
}
