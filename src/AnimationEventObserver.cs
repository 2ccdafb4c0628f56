/*
 * Plays _onAnim when activated or fired and _offAnim when deactivated, through an EntityAnimator
 * or a legacy Animation component, preferring the EntityAnimator when both are set. On the legacy
 * path, playing a clip stores it in currAnim and enables the component so UpdateObject can watch
 * it. The component disables itself when the clip ends, and if it is disabled first, OnDisable
 * snaps the clip to its end. Fast fires and resets sample a final pose instead of playing.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Animation observer")]
public class AnimationEventObserver : RoomEventObserver, IUpdatable
{
// Member Fields

	[SerializeField] string _onAnim;
	[SerializeField] string _offAnim;
	[SerializeField] bool _resetAnim = true;
	[SerializeField] Animation _animator;
	[SerializeField] EntityAnimator _entityAnimator;
	private string currAnim;

	void IUpdatable.UpdateObject()
	{
		// Only the legacy path sets enabled to true, so this polling stops as soon as the
		// Animation stops playing.
		if (_animator == null || !_animator.isPlaying)
		{
			currAnim = null;
			enabled = false;
		}
	}

// RoomEventObserver Methods

	protected override void Awake()
	{
		base.Awake();

		// Components are looked up only when neither animator was assigned in the inspector.
		if (_animator == null && _entityAnimator == null)
		{
			_entityAnimator = GetComponent<EntityAnimator>();
			_animator = GetComponent<Animation>();
		}
	}

	protected override void OnDisable()
	{
		// Disabled mid-clip: samples currAnim at normalized time 1.0 so the pose is not left half-played.
		// SampleAnim uses normalizedTime here, like a fast fire.
		if (!string.IsNullOrEmpty( currAnim ))
		{
			SampleAnim( currAnim, 1.0F );
			currAnim = null;
		}

		base.OnDisable();
	}

	protected override void OnActivate(bool activate)
	{
		if (activate)
			PlayIn();
		else PlayOut();
	}

	protected override void OnFire(bool fast)
	{
		if (fast)
		{
			if (_entityAnimator != null)
			{
				// A fast fire jumps to the clip's end pose by sampling at time 1 and stopping, so
				// no playback is left running.
				_entityAnimator.PlayAnim(_onAnim).timeValue = 1;
				_entityAnimator.Sample();
				_entityAnimator.Stop();
			}
			else
			{
				_animator.Play(_onAnim);
				AnimationState state = _animator[_onAnim];
				state.normalizedTime = 1;
				_animator.Sample();
				_animator.Stop();
			}
		}
		else PlayIn();
	}

	private void SampleAnim(string anim, float time)
	{
		if (_entityAnimator != null)
		{
			_entityAnimator.PlayAnim(anim).timeValue = time;
			_entityAnimator.Sample();
			_entityAnimator.Stop();
		}
		else
		{
			_animator.Play(anim);
			AnimationState state = _animator[anim];
			state.normalizedTime = time;
			_animator.Sample();
			_animator.Stop();
		}
	}

	protected override void OnReset()
	{
		if (!_resetAnim)
			return;

		if (!string.IsNullOrEmpty( _offAnim ))
			SampleAnim( _offAnim, 1.0F );
		else if (!string.IsNullOrEmpty( _onAnim ))
			SampleAnim( _onAnim, 0.0F );
	}

	private void PlayIn()
	{
		if (!string.IsNullOrEmpty(_onAnim))
		{
			if (_entityAnimator != null)
			{
				_entityAnimator.PlayAnim(_onAnim);
			}
			else
			{
				_animator.Play(_onAnim);
				currAnim = _onAnim;
				enabled = true;
			}
		}
	}

	private void PlayOut()
	{
		if (!string.IsNullOrEmpty( _offAnim ))
		{
			if (_entityAnimator != null)
			{
				_entityAnimator.PlayAnim(_offAnim);
			}
			else
			{
				_animator.Play(_offAnim);
				currAnim = _offAnim;
				enabled = true;
			}
		}
	}
}
