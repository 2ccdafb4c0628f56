/*
 * Declares a playable sound with queueing after another ISound, positioning, adjustable volume and
 * pitch, read-only clip, time and playing state, and release of an AudioSource with a forced flag.
 */
using UnityEngine;

public interface ISound {
	void Play();
	void PlayQueued(ISound otherSound);
	void Pause();
	void Stop();
	void SetPosition(Vector3 pos);

	SoundClip CurrentClip { get; }

	float Volume { get; set; }
	float Pitch { get; set; }
	float CurrentTime { get; }
	float ClipLength { get; }

	bool IsPlaying { get; }

	bool FreeSource(AudioSource src, bool forced);
}
