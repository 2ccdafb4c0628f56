/*
 * Asset holding an audio mixer, a curve that maps volume ratios to mixer decibel values, and named
 * channels, each tied to an exposed mixer parameter and a base volume. Setting a channel evaluates
 * the curve at value times base volume and writes the result to the mixer. Reading inverts the
 * curve by bisection on the current mixer value, then divides by the base volume. State caches
 * per-channel volumes, so reads after the first skip both the mixer and the inversion.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

[PersistentScriptableObject]
public class SoundPlayerData : ScriptableObject
{
	[System.Serializable]
	public class ChannelData
	{
		public string volumeVar;
		public float  baseVolume = 1.0f;
	}
	
	[System.Serializable]
	public class ChannelMap
	{
		public string channel;
		public ChannelData data;
	}
	
	[SerializeField]
	private AudioMixer      _mainMixer;

	public AudioMixer MainMixer
	{
		get { return _mainMixer; }
	}

	[SerializeField]
	private AnimationCurve  _volumeDbCurve;

	public float MapVolume(float ratio)
	{
		return _volumeDbCurve.Evaluate(ratio);
	}

	[SerializeField]
	private ChannelMap[]    _channels;

	private ChannelData GetChannelData(string ch)
	{
		// Searches from the end, so with duplicate channel names the last entry wins; unknown
		// names return null.
		for(int i = _channels.Length - 1; i >= 0; --i)
		{
			if(_channels[i].channel == ch)
				return _channels[i].data;
		}
		return null;
	}

	/**
	 * Find root with binary search.
	 */
	private static float FindCurveRoot(AnimationCurve curve, float value, float left, float right, int max_iter = 10)
	{
		int iterations = max_iter;
		float result = right;

		for(int i = 0; i < iterations; ++i)
		{
			// Bisection: the midpoint replaces left when curve minus value has the same sign there
			// as at left, which keeps the root between left and right. Each step halves the
			// interval, so 15 steps shrink it by a factor of 32768.
			result = (left + right) * 0.5f;
			
			float res_left  = curve.Evaluate(result) - value;
			float val_left  = curve.Evaluate(left) - value;
			
			if(val_left != 0.0f && Mathf.Sign(res_left) == Mathf.Sign(val_left))
			{
				left = result;
			}
			else
			{
				right = result;
			}
		}
		
		return result;
	}
	
	/**
	 * Find curve position where given value is returned, 
	 * assuming curve is close to linear function.
	 */
	private static float FindCurveRoot(AnimationCurve curve, float value)
	{
		Keyframe[] keys = curve.keys;
		
		for(int i = 1; i < keys.Length; ++i)
		{
			// Takes the first pair of keys whose values bracket the target, assuming values rise
			// between them; a value outside every pair gives 0.
			if(keys[i-1].value <= value && keys[i].value >= value)
			{
				return FindCurveRoot(curve, value, keys[i-1].time, keys[i].time, 15);
			}
		}
		
		// out of range.
		return 0.0f;
	}
	
	// private
	private float GetChannelVolume(string ch)
	{
		ChannelData data = GetChannelData(ch);
		if(data != null)
		{
			float db;
			_mainMixer.GetFloat(data.volumeVar, out db);
			// Example: with base volume 0.5, a stored value of 0.8 was written as curve(0.4);
			// inversion finds 0.4, and dividing by 0.5 gives back 0.8.
			return FindCurveRoot(_volumeDbCurve, db) / data.baseVolume;
		}
		return 0.0f;
	}
	
	private void SetChannelVolume(string ch, float value)
	{
		ChannelData data = GetChannelData(ch);
		if(data != null)
		{
			_mainMixer.SetFloat(data.volumeVar, _volumeDbCurve.Evaluate(value * data.baseVolume));
		}
	}
	
	public string[] GetChannelList()
	{
		string[] channels = new string[_channels.Length];
		for(int i = 0; i < _channels.Length; ++i)
		{
			channels[i] = _channels[i].channel;
		}
		return channels;
	}
	
	public State MakeState()
	{
		return new State(this);
	}
		
	public class State
	{
		private SoundPlayerData data;
		private Dictionary<string, float> channelVolumes = new Dictionary<string, float>();

		public State(SoundPlayerData data)
		{
			this.data = data;
		}

		public SoundPlayerData Data
		{
			get { return data; }
		}

		public float GetChannelVolume(string channel)
		{
			float vol;
			if (!channelVolumes.TryGetValue(channel, out vol))
			{
				vol = data.GetChannelVolume(channel);
				// Only the first read goes to the mixer; later mixer changes made outside this
				// State are not seen.
				channelVolumes[channel] = vol;
			}
			return vol;
		}

		public void SetChannelVolume(string channel, float v)
		{
			channelVolumes[channel] = v;
			data.SetChannelVolume(channel, v);
		}

		public void ResetChannels()
		{
			string[] list = data.GetChannelList();
			for (int i = 0; i < list.Length; ++i)
			{
				// Writes the mixer and the cache directly, with the same effect as
				// SetChannelVolume.
				data.SetChannelVolume(list[i], 1.0f);
				channelVolumes[list[i]] = 1.0f;
			}
		}
	}
}
