/*
 * Base for pooled, reusable effects: a factory calls Create once to parent the instance under its
 * effect root, Enable starts a run, Stop asks it to wind down and Disable returns it to the pool.
 * Each public step does the shared work first (optional sound, start and end quick effects, volume
 * scaling) and then calls the matching abstract hook, so subclasses supply only DoEnable, DoStop,
 * DoDisable and DoUpdate.
 */
using UnityEngine;

public abstract class BaseEffect : UpdateBehaviour, IUpdatable {
	[SerializeField]
	private SoundClip _sound;
	[SerializeField]
	private BaseQuickEffect _startEffect;
	[SerializeField]
	private BaseQuickEffect _endEffect;
	[SerializeField]
	private bool _scaleVolume;
	private ISound soundHandle;
	private EffectData currentData;

	protected EffectFactory owningFactory;

	protected abstract void DoEnable(EffectData data);
	protected abstract void DoStop();
	protected abstract void DoDisable();
	protected abstract void DoUpdate();

	/// <summary>
	/// The per-frame tick goes straight to the subclass hook, where several subclasses notice a
	/// lost target and call Stop or Disable.
	/// </summary>
	void IUpdatable.UpdateObject() {
		DoUpdate();
	}

	protected virtual void DoSetPower(float value) {
	}

	public virtual void SetDirection(Vector3 dir) {
	}

	protected virtual void Awake() {
	}

	protected virtual void OnDestroy() {
		if (soundHandle != null) {
			soundHandle.Stop();
			soundHandle = null;
		}
	}

	/// <summary>
	/// The prefab's local scale is copied after reparenting, because Unity's parent setter keeps
	/// world scale by adjusting local scale.
	/// </summary>
	public void Create(EffectFactory owner, BaseEffect prefab) {
		owningFactory = owner;
		transform.parent = owner.EffectRoot;
		transform.localScale = prefab.transform.localScale;
	}

	private static BaseQuickEffect.EffectData ConvertData(EffectData data) {
		return new BaseQuickEffect.EffectData {
			graphics = data.graphics,
			normal = data.target.forward,
			pos = data.target.position,
			sndContext = data.soundContext
		};
	}

	/// <summary>
	/// The sound follows the target, or this object when the target is null; with _scaleVolume,
	/// power sets the volume directly, so power 0.5 plays at half volume.
	/// </summary>
	public void Enable(EffectData data) {
		if (_sound != null) {
			soundHandle = SoundPlayer.Instance.CreateTransformSound(_sound,
				data.target ?? transform, true, data.soundContext);
			if (_scaleVolume) {
				soundHandle.Volume = data.power;
			}
		}
		currentData = data;
		if (_startEffect != null && data.target != null) {
			owningFactory.PlayQuickEffect(_startEffect, ConvertData(data));
		}
		gameObject.SetActive(true);
		DoEnable(data);
	}

	public void Stop() {
		// Clearing currentData keeps a repeated Stop from playing the end effect twice, while
		// DoStop still runs on every call.
		if (_endEffect != null && currentData != null && currentData.target != null) {
			owningFactory.PlayQuickEffect(_endEffect, ConvertData(currentData));
			currentData = null;
		}
		DoStop();
	}

	public void Disable() {
		DoDisable();
		// The factory root and the factory's reference are reset before deactivation; the sound is
		// stopped last, and only if one was created.
		transform.parent = owningFactory.EffectRoot;
		owningFactory.ClearReference(this);
		gameObject.SetActive(false);
		if (soundHandle == null) {
			return;
		}
		soundHandle.Stop();
		soundHandle = null;
	}

	public void SetPower(float value) {
		if (_scaleVolume && soundHandle != null) {
			soundHandle.Volume = value;
		}
		DoSetPower(value);
	}

	public class EffectData {
		public IObjectGraphics graphics;
		public object soundContext;
		public Transform target;
		public float power = 1f;
	}
}
