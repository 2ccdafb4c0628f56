/*
 * Plays one sound once per run when progress first reaches _time, using the SoundClip when set and
 * otherwise the raw AudioSource. Start resets the played flag, and end plays the sound if no
 * update reached the time.
 */
using UnityEngine;

public class GuiAnimSound : GuiAnimNode
{
	[SerializeField]
	private SoundClip _sound;
	
	[SerializeField]
	private AudioSource _rawSound;
	
	[SerializeField]
	private float _time;
	
	/// <summary>
	/// The played flag makes each state sound at most once per run of the animation.
	/// </summary>
	class State
	{
		public State(float time, SoundClip clip)
		{
			this.time = time; 
			this.clip = clip; 
		}
		
		public State(float time, AudioSource raw)
		{
			this.time = time; 
			this.raw = raw; 
		}
		public float time;
		public SoundClip clip;
		public AudioSource raw;
		public bool played;
		
		public void Play()
		{
			if(!played)
			{
				played = true;
				if(clip != null)
				{
					SoundPlayer.Instance.CreateSound(clip, true, null);
				}
				else if(raw != null)
				{
					raw.Play();
				}
			}
		}
	}


	protected override bool CanApplyState (GuiAnimNode realNode)
	{
		return realNode != null && realNode is GuiAnimSound; 
	}

	protected override object DoMakeState (GuiAnimator owner, GuiAnimNode realNode, bool asRef)
	{
		if(_sound == null)
		{
			return new State(_time, _rawSound); 
		}
		else
		{
			return new State(_time, _sound); 
		}
	}

	protected override void DoStartAnim (object state)
	{
		State S = (State)state;
		S.played = false;
		// A time of zero plays at start rather than waiting for an update.
		if(S.time == 0)
		{
			S.Play();
		}	
	}

	

	protected override void DoEndAnim (object state)
	{
		State S = (State)state;
		// Covers runs that end before progress reaches _time; a state that already played is
		// skipped by its flag.
		S.Play();
	}

	protected override void DoUpdateAnim (float t, object state)
	{
		State S = (State)state;
		// With _time 0.5, an update at 0.3 does nothing, one at 0.6 plays, and later ones skip.
		if(t >= S.time && !S.played)
		{
			// not played  yet, play it
			S.Play();
		}
	}
}
