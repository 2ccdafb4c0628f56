/*
 * Plays one clip with a context object through a SoundPlayer, passing every call on to a
 * BasicSoundData built with 1, 1. It keeps the owner so play, queued play and stop all reach the
 * same player.
 */
using UnityEngine;

namespace Sound {
	public class BasicSound : ISound {
		SoundPlayer owner;
		BasicSoundData data = new BasicSoundData(1, 1);
		public BasicSound(SoundPlayer owner, SoundClip clip, object ctx)
		{
			this.owner = owner;
			data.clip = clip;
			data.sndContext = ctx;
		}
		
		public void Play()
		{
			data.Play(this, owner, null);
		}
		
		public void PlayQueued(ISound otherSound)
		{
			// Queued play passes the other sound to BasicSoundData, where Play passes null.
			data.Play(this, owner, otherSound);
		}

		public void Pause()
		{
			data.Pause();
		}
		public void Stop()
		{
			data.Stop(owner);
		}

		public SoundClip CurrentClip {
			get {
				return data.clip;
			}
		}
		/// <summary>
		/// Returns whatever BasicSoundData decides for this source and flag.
		/// </summary>
		public bool FreeSource(UnityEngine.AudioSource src, bool forced)
		{
			return data.FreeSource(src, forced);
		}
		
		public float Volume {
			get {
				return data.Volume;
			}
			set {
				data.Volume = value;
			}
		}
		public float Pitch {
			get {
				return data.Pitch;
			}
			set {
				data.Pitch = value;
			}
		}
		
		public float CurrentTime {
			get {
				return data.CurrentTime;
			}
		}
		public float ClipLength {
			get {
				return data.ClipLength;
			}
		}
		
		public bool IsPlaying {
			get {
				return data.IsPlaying;
			}
		}
		
		public void SetPosition(Vector3 pos)
		{
			data.SetPos(pos);
		}
	}
}
