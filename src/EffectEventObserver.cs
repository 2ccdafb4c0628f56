/*
 * Plays one-shot effects and runs a continuous effect for room events. Activation and non-fast
 * fires play _onEffect and then start _contEffect; deactivation plays _offEffect and stops it;
 * reset only stops it. The continuous effect is held as a pool reference in effect and follows
 * this transform.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Effect Observer")]
public class EffectEventObserver : RoomEventObserver
{
// Exposed Member Fields

	[SerializeField] BaseQuickEffect _onEffect;
	[SerializeField] BaseQuickEffect _offEffect;
	[SerializeField] BaseEffect _contEffect;
	[SerializeField] bool _contOnFire;
	[SerializeField] bool _effectOnTriggerer;
	[SerializeField] RoomObjectGraphics _roomGfx;

// Member Fields

	PoolReference<BaseEffect> effect;

// RoomEventObserver Methods

	protected override void OnEnable()
	{
		base.OnEnable();
		// Re-creates the continuous effect when the component is re-enabled after being fired, if
		// _contOnFire asks for it.
		if (IsFired && _contOnFire)
			StartEffect();
	}

	protected override void OnActivate(bool activate)
	{
		if (activate)
			PlayIn();
		else PlayOut();
	}

	protected override void OnFire(bool fast)
	{
		if (!fast)
			PlayIn();
		else if (_contOnFire)
			StartEffect();
	}

	protected override void OnReset()
	{
		StopEffect();
	}

// Private Methods

	private BaseQuickEffect.EffectData MakeData()
	{
		//triggerer?
		if (_effectOnTriggerer)
		{
			// With _effectOnTriggerer, the one-shot effect is placed at the triggering entity and
			// uses its sound context and graphics. Without a triggerer it falls back to this
			// object's position and _roomGfx.
			Entity ent = Triggerer;
			if (ent != null)
			{
				BaseQuickEffect.EffectData toRet = new BaseQuickEffect.EffectData();
				toRet.pos = ent.WorldPosition;
				toRet.normal = ent.ForwardVector;
				toRet.sndContext = ent.SoundContext;
				toRet.graphics = ent.RealGraphics;
				return toRet;
			}
		}

		BaseQuickEffect.EffectData thisToRet = new BaseQuickEffect.EffectData();
		thisToRet.pos = transform.position;
		thisToRet.normal = transform.forward;
		thisToRet.graphics = _roomGfx;
		return thisToRet;
	}

	private void PlayIn()
	{
		if (_onEffect != null)
			EffectFactory.Instance.PlayQuickEffect(_onEffect, MakeData());

		StartEffect();
	}

	private void PlayOut()
	{
		if (_offEffect != null)
			EffectFactory.Instance.PlayQuickEffect(_offEffect, MakeData());

		StopEffect();
	}

	private void StartEffect()
	{
		BaseEffect.EffectData data = new BaseEffect.EffectData();
		data.target = transform;
		data.graphics = _roomGfx;
		effect = EffectFactory.Instance.CreateEffect<BaseEffect>(_contEffect, data);
	}

	private void StopEffect()
	{
		if (effect != null)
		{
			// The pooled object may already be gone, so Stop is called only while the reference is
			// still valid.
			if (effect.IsValid)
				effect.Object.Stop();
			effect = null;
		}
	}
}
