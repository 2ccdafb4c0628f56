/*
 * Plays a timed transition of _length seconds in or out on a target. It hands normalized progress
 * to each ObjectTransformerBase, fires quick effects on start, reverse and end, and can keep a
 * continuous pooled effect running while it plays. Play records the transformers' states and
 * enables updates. Playing the opposite direction mid-way only flips the timer's direction. Stop
 * or FastForward lands on a recorded end state chosen from the start direction and the current
 * direction.
 */
using UnityEngine;

public class ObjectTransformer : UpdateBehaviour, IUpdatable
{
	[SerializeField]
	private float _length = 1f;
	[SerializeField]
	private BaseQuickEffect _startEffect;
	[SerializeField]
	private BaseQuickEffect _endEffect;
	[SerializeField]
	private BaseQuickEffect _reverseEffect;
	[SerializeField]
	private BaseEffect _contEffect;
	[SerializeField]
	private bool _resetContOnReverse;

	[SerializeField]
	private ObjectTransformerBase[] _realTransformers;
	[SerializeField]
	private Transform _target;

	[SerializeField]
	private RoomObjectGraphics _gfx;
	[SerializeField]
	private bool _stopOnDisable;

	void IUpdatable.UpdateObject()
	{
		if (!isPlaying)
		{
			enabled = false;
		}
		// Going in, the timer rises toward _length; going out, it falls toward 0. Reaching either
		// bound calls Stop, so the final pose comes from ApplyState rather than DoUpdate.
		if (playingIn)
		{
			timer += Time.deltaTime;
			if (timer >= _length)
			{
				Stop();
				return;
			}
		}
		else
		{
			timer -= Time.deltaTime;
			if (timer <= 0f)
			{
				Stop();
				return;
			}
		}
		float t = Mathf.Clamp01(timer / _length);
		// A play that started out begins with timer = _length, so flipping keeps t running from 0
		// toward 1 from the transformers' view. Example: _length 2, timer 1.5 going out gives t =
		// 0.25.
		if (reverse)
		{
			t = 1f - t;
		}
		DoUpdate(t, playingIn);
	}
	
	private float timer;
	private bool isPlaying;
	private bool playingIn;
	private bool reverse;
	
	private PoolReference<BaseEffect> effect;

	private Transform Target
	{
		get
		{
			// Falls back to this object's transform and caches it.
			if (_target == null)
			{
				_target = transform;
			}
			return _target;
		}
	}
	
	private void DoStart(bool isIn)
	{
		if (_realTransformers != null)
		{
			Transform target = Target;
			for (int i = 0; i < _realTransformers.Length; i++)
			{
				ObjectTransformerBase t = _realTransformers[i];
				if (t != null)
				{
					t.RecordStates(target, isIn);
				}
			}
		}
	}
	private void DoEnd(bool isIn)
	{
		if (_realTransformers != null)
		{
			Transform target = Target;
			for (int i = 0; i < _realTransformers.Length; i++)
			{
				ObjectTransformerBase t = _realTransformers[i];
				if (t != null)
				{
					t.ApplyState(target, isIn);
				}
			}
		}
	}
	private void DoUpdate(float t, bool isIn)
	{
		if (_realTransformers != null)
		{
			Transform target = Target;
			for (int i = 0; i < _realTransformers.Length; i++)
			{
				ObjectTransformerBase tr = _realTransformers[i];
				if (tr != null)
				{
					tr.DoUpdate(target, t, isIn);
				}
			}
		}
	}

	private void PlayContEffect()
	{
		// Stops any previous continuous effect first, so only one runs at a time.
		if (effect != null && effect.IsValid)
		{
			effect.Object.Stop();
		}
		BaseEffect.EffectData data = new BaseEffect.EffectData();
		data.target = transform;
		data.graphics = _gfx;
		effect = EffectFactory.Instance.CreateEffect<BaseEffect>(_contEffect, data);
	}
	private void PlayEffect(BaseQuickEffect effect)
	{
		EffectFactory.Instance.PlayQuickEffect(effect, transform.position, transform.forward);
	}
	public void Play(bool isIn)
	{
		if (!gameObject.activeInHierarchy)
		{
			//Can't be here
			return;
		}
	
		// Same direction while playing is ignored. The opposite direction reverses from the
		// current timer without recording states again.
		if (isPlaying)
		{
			if (isIn == playingIn)
			{
				//Already doing this
				return;
			}
			playingIn = isIn;
			PlayEffect(_reverseEffect);
			if (_resetContOnReverse && _contEffect != null)
			{
				PlayContEffect();
			}
		}
		else
		{
			// A fresh play starts from the bound matching its direction.
			timer = (isIn ? 0f : _length);
			isPlaying = true;
			playingIn = isIn;
			reverse = !isIn;
			DoStart(isIn);
			enabled = true;
			PlayEffect(_startEffect);
			//Start or restart effect
			if (_contEffect != null)
			{
				PlayContEffect();
			}
		}
	}
	public void FastForward(bool isIn)
	{
		// When nothing is playing, this records states as a fresh play would, so Stop has
		// endpoints to apply.
		if (!isPlaying)
		{
			DoStart(isIn);
			reverse = !isIn;
		}
		isPlaying = true;
		playingIn = isIn;
		Stop(false);
	}

	public void Stop(bool withEffect = true)
	{
		if (isPlaying)
		{
			if (withEffect)
			{
				PlayEffect(_endEffect);
			}
			if (effect != null && effect.IsValid)
			{
				effect.Object.Stop();
			}
			effect = null;
			// Applies the recorded end when the play still runs in its starting direction,
			// otherwise the start. Started in and still in: true^false → end. Started in, reversed
			// out: false^false → start. Started out and still out: false^true → end.
			DoEnd(playingIn ^ reverse);
			isPlaying = false;
		}
		enabled = false;
	}
	protected override void OnDisable()
	{
		if (_stopOnDisable)
		{
			// Snaps to the final state without the end effect.
			Stop(false);
		}
		base.OnDisable();
	}
}
