/*
 * Plays effects for one object: a repeating move effect while it moves, a repeating constant
 * effect at all times, and one continuous pooled effect that is replaced whenever the chosen one
 * changes. Each kind is a stack of tagged entries. The last entry pushed wins, then the
 * environment base from MoveEffectBase, then this object's serialized defaults; the continuous
 * kind has no default. UpdateObject refreshes the environment state each frame before choosing.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoveEffectObject : UpdateBehaviour, IUpdatable {
	struct EffectState {
		public object tag;
		public BaseQuickEffect effect;
		public Vector3 offset;

		public EffectState(object tag, BaseQuickEffect effect, Vector3 offset) {
			this.tag = tag;
			this.effect = effect;
			this.offset = offset;
		}
	}

	struct ContEffectState {
		public object tag;
		public BaseEffect effect;

		public ContEffectState(object tag, BaseEffect effect) {
			this.tag = tag;
			this.effect = effect;
		}
	}

	[SerializeField] BaseQuickEffect _baseEffect;
	[SerializeField] BaseQuickEffect _constantEffect;
	/// <summary>
	/// Intervals set the gap between repeats; the start times are the first countdown after
	/// StartMoveEffect, or after the first constant push onto an empty stack.
	/// </summary>
	[SerializeField] float _moveEffectInterval = 0.5f;
	[SerializeField] float _constantEffectInterval = 0.5f;
	[SerializeField] float _moveEffectStartTime;
	[SerializeField] float _constantEffectStartTime;
	[SerializeField] EffectTransformationData _changeEffects;

	List<EffectState> effectStack = new List<EffectState>();
	List<EffectState> staticEffects = new List<EffectState>();
	List<ContEffectState> contEffects = new List<ContEffectState>();

	EffectState baseState, baseStaticState;
	EffectState envState, envStaticState;
	ContEffectState envContState;
	/// <summary>
	/// Cleared and set again by UpdateEnv on every update, so the environment choice follows
	/// whichever base currently has top priority.
	/// </summary>
	bool hasEnvState;

	float staticTimer = 0;
	float moveTimer = 0;

	Entity owner;
	bool isMoving = false;

	BaseEffect currContEffect;
	/// <summary>
	/// Pooled handle of the continuous effect instance now playing; currContEffect holds the
	/// untransformed effect it was made from.
	/// </summary>
	PoolReference<BaseEffect> contEffect;


	/// <summary>
	/// UpdateEnv runs first so that Effect, StaticEffect and TopContEffect see this frame's
	/// environment base.
	/// </summary>
	void IUpdatable.UpdateObject() {
		UpdateEnv();

		if(isMoving) {
			moveTimer -= Time.deltaTime;
			if(moveTimer <= 0) {
				// The timer resets to the full interval rather than adding it on, so any overshoot
				// past zero is dropped.
				moveTimer = _moveEffectInterval;
				PlayEffect(Effect);
			}
		}

		staticTimer -= Time.deltaTime;
		if(staticTimer <= 0) {
			staticTimer = _constantEffectInterval;
			PlayEffect(StaticEffect);
		}

		var currEff = TopContEffect;
		// Compared with the untransformed effect, so a stable choice is not recreated each frame
		// even though the instance comes from the transformed effect.
		if(currEff != currContEffect) {
			currContEffect = currEff;
			// The old instance is stopped before any new one is made; when the choice becomes
			// null, only the stop happens.
			if(contEffect != null && contEffect.IsValid) {
				contEffect.Object.Stop();
			}
			if(currEff != null) {
				currEff = EffectTransformationData.GetEffect(_changeEffects, currEff);
				BaseEffect.EffectData data;
				if(owner != null) {
					data = owner.MakeEffectData();
				} else {
					data = new BaseEffect.EffectData() {
						target = this.transform
					};
				}
				contEffect = EffectFactory.Instance.CreateEffect<BaseEffect>(currEff, data);
			}
		}
	}

	EffectState Effect {
		get {
			if(effectStack.Count > 0) {
				return effectStack[effectStack.Count - 1];
			}
			// The environment entry is used only when it actually has an effect; otherwise the
			// object's own default plays.
			if(hasEnvState && envState.effect != null) {
				return envState;
			}
			return baseState;
		}
	}
	EffectState StaticEffect {
		get {
			if(staticEffects.Count > 0) {
				return staticEffects[staticEffects.Count - 1];
			}
			if(hasEnvState && envStaticState.effect != null) {
				return envStaticState;
			}
			return baseStaticState;
		}
	}
	BaseEffect TopContEffect {
		get {
			if(contEffects.Count > 0) {
				return contEffects[contEffects.Count - 1].effect;
			}
			if(hasEnvState) {
				return envContState.effect;
			}
			return null;
		}
	}

	void Awake() {
		baseState = new EffectState(null, _baseEffect, Vector3.zero);
		baseStaticState = new EffectState(null, _constantEffect, Vector3.zero);
	}

	public void PushMoveEffect(object tag, BaseQuickEffect effect, Vector3 offset) {
		// The transformation is applied when an entry is pushed, whereas the continuous effect is
		// transformed only when its instance is created.
		effectStack.Add(new EffectState(tag, EffectTransformationData.GetEffect(_changeEffects, effect), offset));
	}
	public void PopMoveEffect(object tag) {
		// Every entry with this tag is removed, matched by reference; iterating backwards keeps
		// RemoveAt from skipping the next entry.
		for(int i = effectStack.Count - 1; i >= 0 ; --i) {
			if(effectStack[i].tag == tag) {
				effectStack.RemoveAt(i);
			}
		}
	}

	public void PushContantEffect(object tag, BaseQuickEffect effect, Vector3 offset) {
		// The start delay applies only when the first constant entry arrives, not on each later
		// push.
		if(staticEffects.Count == 0) {
			staticTimer = _constantEffectStartTime;
		}
		staticEffects.Add(new EffectState(tag, EffectTransformationData.GetEffect(_changeEffects, effect), offset));
	}
	public void PopConstantEffect(object tag) {
		for(int i = staticEffects.Count - 1; i >= 0 ; --i) {
			if(staticEffects[i].tag == tag) {
				staticEffects.RemoveAt(i);
			}
		}
	}

	public void PushContEffect(object tag, BaseEffect effect) {
		contEffects.Add(new ContEffectState(tag, effect));
	}
	public void PopContEffect(object tag) {
		for(int i = contEffects.Count - 1; i >= 0 ; --i) {
			if(contEffects[i].tag == tag) {
				contEffects.RemoveAt(i);
			}
		}
	}

	public void RegOwner(Entity owner) {
		this.owner = owner;
	}

	public void StartMoveEffect() {
		isMoving = true;
		moveTimer = _moveEffectStartTime;
	}
	public void StopMoveEffect() {
		isMoving = false;
	}

	protected override void OnDisable() {
		// Clearing both fields means the next update sees a change and creates the continuous
		// effect again after re-enabling.
		if(contEffect != null) {
			if(contEffect.IsValid) {
				contEffect.Object.Stop();
			}
			contEffect = null;
			currContEffect = null;
		}
		base.OnDisable();
	}

	void PlayEffect(EffectState state) {
		BaseQuickEffect.EffectData data;
		if(owner != null) {
			// With an owner the effect follows the entity's position, facing and graphics;
			// otherwise this transform's position and forward are used.
			data = new BaseQuickEffect.EffectData {
				pos = owner.WorldPosition + state.offset,
				normal = owner.ForwardVector,
				graphics = owner.RealGraphics
			};
		} else {
			data = new BaseQuickEffect.EffectData {
				pos = transform.position + state.offset,
				normal = transform.forward
			};
		}

		EffectFactory.Instance.PlayQuickEffect(state.effect, data);
	}

	void UpdateEnv() {
		hasEnvState = false;

		BaseQuickEffect envEff;
		Vector3 envOffset;
		BaseQuickEffect envCEff;
		Vector3 envCOffset;
		BaseEffect envC;
		if(MoveEffectBase.GetCurrentBase(out envEff, out envOffset, out envCEff, out envCOffset, out envC)) {
			hasEnvState = true;
			// Environment entries are tagged with this object, though they are rebuilt each frame
			// rather than popped.
			envState = new EffectState(this, envEff, envOffset);
			envStaticState = new EffectState(this, envCEff, envCOffset);
			envContState = new ContEffectState(this, envC);
		}
	}
}
