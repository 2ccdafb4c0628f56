/*
 * Audio filter that fills each buffer from a waveform curve at a phase advancing by frequency over
 * 48000 per sample frame, on one or both channels.
 */
using UnityEngine;

public class SoundSineTone : MonoBehaviour
{
	[SerializeField]
	private float          _freq     = 440.0f;
	[SerializeField]
	private AnimationCurve _waveForm = null;
	// State
	private float timer;

	private void OnAudioFilterRead(float[] data, int channels)
	{
		float freq = _freq / 48000.0f;

		int len = data.Length;

		if(channels == 2)
		{
			for(int i = 0; i < len; i += channels)
			{
				timer += freq;

				data[i] = data[i+1] = _waveForm.Evaluate(timer);
			}
		}
		else
		{
			for(int i = 0; i < len; i += channels)
			{
				timer += freq;

				data[i] = _waveForm.Evaluate(timer);
			}
		}

		// Wraps the phase once per buffer to keep the float small.
		timer = Mathf.Repeat(timer, 1f);
	}
}
