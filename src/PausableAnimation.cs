/*
 * Freezes the enabled states of a legacy Animation by setting their speed to 0 when pause turns
 * on, and restores it when pause turns off. Only one oldSpeed is kept, so every state resumes at
 * the speed of the last state paused. Events are ignored while the animation isn't playing.
 */
using UnityEngine;

public class PausableAnimation : UpdateBehaviour, IPauseListener
{
	[SerializeField]
	private Animation _anim;
	
	private float oldSpeed;

	void IPauseListener.PauseChanged (bool pause)
	{
		if (_anim != null && _anim.isPlaying)
		{
			if (pause)
			{
				foreach (AnimationState state in _anim)
				{
					if (state.enabled)
					{
						oldSpeed = state.speed;
						state.speed = 0f;
					}
				}
			}
			else
			{
				foreach (AnimationState state in _anim)
				{
					if (state.enabled)
					{
						state.speed = oldSpeed;
					}
				}
			}
		}
	}

	private void Awake()
	{
		if (_anim == null)
		{
			_anim = GetComponent<Animation>();
		}
		// Without an Animation assigned or on this object, the component removes itself.
		if (_anim == null)
		{
			Destroy(this);
			return;
		}
	}
}
