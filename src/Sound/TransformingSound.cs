/*
 * Plays a clip whose audio source follows a target transform. Play starts the clip through
 * BasicSoundData. Once a source is assigned, it borrows a free TransformSound from the owning
 * SoundPlayer to move that source each frame; if none is free, the sound is stopped. Stop and
 * FreeSource hand the borrowed follower back, and the remaining members pass straight through to
 * the data.
 */
using UnityEngine;

namespace Sound
{
	public class TransformingSound : ISound
	{
		private SoundPlayer owner;
		
		private Transform follow;
		
		private TransformSound myObject;
		
		private Transform target;
		
		private BasicSoundData data = new BasicSoundData(1, 1);
		
		public TransformingSound(SoundPlayer owner, SoundClip clip, Transform target, object ctx)
		{
			this.owner = owner;
			data.clip  = clip;
			data.sndContext = ctx;
			this.target = target;
		}
		
		public void Play()
		{
			data.Play(this, owner, null);
			// A null source means the clip got no audio source, so no follower is borrowed.
			if(data.source != null)
			{
				myObject = owner.GetFreeTransformSound();
				
				if (myObject != null)
				{
					myObject.Init(data.source, target);
				}
				else
				{
					Stop();
				}
			}
		}
		
		public void PlayQueued(ISound otherSound)
		{
			// Unlike Play, this borrows no TransformSound follower, so the source does not track
			// the target.
			data.Play(this, owner, otherSound);
		}
		
		public void Pause()
		{
			data.Pause();
		}

		public void Stop()
		{
			data.Stop(owner);
			if(myObject != null)
			{
				myObject.Free();
				myObject = null;
			}
		}
		
		public bool FreeSource(AudioSource src, bool forced)
		{
			// The follower is released only when the data really gave up the source; otherwise it
			// keeps following.
			if(data.FreeSource(src, forced))
			{
				if(myObject != null)
				{
					myObject.Free();
					myObject = null;
				}

				return true;
			}
			return false;
		}
		
		public SoundClip CurrentClip
		{
			get { return data.clip; }
		}

		public float Volume
		{
			get { return data.Volume; }
			set { data.Volume = value; }
		}

		public float Pitch
		{
			get { return data.Pitch; }
			set { data.Pitch = value; }
		}
		
		public float CurrentTime
		{
			get { return data.CurrentTime; }
		}
		
		public float ClipLength
		{
			get { return data.ClipLength; }
		}

		public bool IsPlaying
		{
			get { return data.IsPlaying; }
		}
		
		public void SetPosition(Vector3 pos)
		{
			data.SetPos(pos);
		}
	}
}
