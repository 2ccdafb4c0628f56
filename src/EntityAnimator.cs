/*
 * Plays named animations on a legacy Animation component, mapping each name to a clip, speed and
 * restart rules and wrapping the clip's AnimationState in an AnimatorState. That wrapper fires
 * timed quick effects and sounds as playback crosses their times, keeps one continuous effect
 * alive while the state runs, and preserves speed across pauses. UpdateObject polls the current
 * state, plays NextAnim when a clip ends and disables the component when idle. PushAnim and
 * PopAnim keep a stack of displaced states, so a temporary animation can hand back to the one it
 * interrupted.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Ittle 2/Entity/Entity Animator")]
public class EntityAnimator : UpdateBehaviour, IBaseUpdateable, IUpdatable, IPauseListener {
	[System.Serializable]
	public class EffectData {
		/// <summary>
		/// A chance of 0 or less always fires. Otherwise the effect fires when Random.value is at
		/// most chance, so 0.25 fires on about a quarter of crossings.
		/// </summary>
		public float chance;
		public float time;
		public BaseQuickEffect effect;
		public SoundClip soundEffect;
		/// <summary>
		/// When true, time is a fraction of the clip length; otherwise it is in seconds.
		/// </summary>
		public bool timeIsPercent = true;
	}
	
	[System.Serializable]
	public class AnimationData {
		[SerializeField]
		private string _name;
		[SerializeField]
		private string _animName;
		[SerializeField]
		private string _nextAnim;
		[SerializeField]
		private EffectData[] _effects = null;
		[SerializeField]
		private BaseEffect _contEffect = null;
		[SerializeField]
		private bool _loop = true, _restart = true;
		[SerializeField]
		private float _speed = 1.0f;

		public string Name { get { return _name; } }
		public string AnimName { get { return string.IsNullOrEmpty(_animName) ? _name : _animName; } }
		public string NextAnim { get { return _nextAnim; } }
		public bool Loop { get { return _loop; } }
		public bool Restart { get { return _restart; } }
		public float Speed { get { return _speed; } }
		
		public EffectData[] GetEffects() { return _effects; }
		public BaseEffect ContEffect { get { return _contEffect; } }

		/// <summary>
		/// Holds one AnimatorState per entry, created on first play and reused afterwards.
		/// </summary>
		public AnimatorState StoredState { get; set; }
	}
	
	public class AnimatorState {
		private AnimationState realState;
		private float speedMul;
		private float oldSpeed;
		private bool pause = false;
		private Entity owner;
		private Transform ownerTransform;
		
		private EffectData[] realEffects;
		private BaseEffect realContEffect;
		
		private PoolReference<BaseEffect> contEffect;
		
		private float prevTime;
		private float pauseMul = 1.0f;
		
		public string anim;
		
		public AnimatorState(AnimationState state, string name, float speedMul, 
							 EntityAnimator.AnimationData data, Entity owner, Transform ownerTrans) {
			realState = state;
			anim = name;
			this.speedMul = speedMul;
			PrivData = data;
			this.owner = owner;
			this.ownerTransform = ownerTrans;

			if(data != null) {
				var effs = data.GetEffects();
				if(effs != null && effs.Length > 0) {
					// Kept null when empty, so UpdateEffects returns at once.
					realEffects = effs;
				}
				realContEffect = data.ContEffect;
			}
			
			// Applies speedMul to the clip; with Speed 1.5 the state plays at 1.5.
			speed = 1;
			pauseMul = 1;
		}
		
		private static int SortEffect(EffectData a, EffectData b) {
			return (int)Mathf.Sign(a.time - b.time);
		}
		
		//references to the animation data
		public System.Object PrivData { get; private set; }
		
		public float timeValue {
			get {
				return realState.normalizedTime; 
			}
			set {
				realState.normalizedTime = value;
				// Scrubbing forward fires every effect whose time was crossed, while scrubbing
				// back is treated as a loop wrap in UpdateEffects.
				UpdateEffects(realState.time);
			}
		}

		public float realTime {
			get {
				return realState.time;
			}
			set {
				realState.time = value;
				UpdateEffects(realState.time);
			}
		}

		public float speed {
			set {
				// oldSpeed keeps the unpaused speed. pauseMul is 0 while paused, so a speed change
				// then keeps the clip frozen until unpausing restores it.
				oldSpeed = value * speedMul;
				realState.speed = (oldSpeed * pauseMul);
			}
		}
		
		public bool isLoop {
			get { return realState.wrapMode == WrapMode.Loop || realState.wrapMode == WrapMode.PingPong; }
		}
		
		public bool isDone {
			get { return !realState.enabled; }
		}
		
		public bool paused {
			get { return pause; }
			set {
				if (pause != value && realState != null) {
					if (value) {
						oldSpeed = realState.speed;
						realState.speed = 0;
						pauseMul = 0;
					} else {
						realState.speed = oldSpeed;
						pauseMul = 1;
					}
					pause = value;
				}
			}
		}
		
		public void Start() {
			if (contEffect != null && contEffect.IsValid) {
				contEffect.Object.Stop();
			}
			contEffect = null;
			
			if (realContEffect != null && owner != null) {
				contEffect = EffectFactory.Instance.CreateEffect<BaseEffect>(realContEffect, MakeEffectData());
			}
			
			// prevTime -1 makes the window (-1, 0], so effects at time 0 fire immediately.
			prevTime = -1;
			UpdateEffects(0);
		}
		
		public void Stop() {
			if (contEffect != null && contEffect.IsValid) {
				contEffect.Object.Stop();
			}
			contEffect = null;
		}

		private BaseQuickEffect.EffectData MakeQuickEffectData() {
			BaseQuickEffect.EffectData edata = new BaseQuickEffect.EffectData();
			edata.power = 1.0f;
			if (owner == null) {
				edata.normal = ownerTransform.forward;
				edata.pos = ownerTransform.position;
				edata.sndContext = ownerTransform;
			} else {
				edata.graphics = owner.RealGraphics;
				edata.normal = owner.ForwardVector;
				edata.pos = owner.WorldPosition;
				edata.sndContext = owner.SoundContext;
			}
			return edata;
		}
		
		private BaseEffect.EffectData MakeEffectData() {
			if (owner != null) {
				return owner.MakeEffectData();
			} else {
				BaseEffect.EffectData r = new BaseEffect.EffectData();
				r.soundContext = ownerTransform;
				r.target = ownerTransform;
				return r;
			}
		}

		private void UpdateEffects(float newTime) {
			if (realEffects == null) {
				return;
			}
			
			//check if looped and reverse time check
			float ptime = prevTime;
			// Time went backwards, as after a loop wrap. The rest of the clip is first flushed up
			// to length + 0.5, then scanning restarts from -1; with length 2, prev 1.8 and new
			// 0.1, this fires (1.8, 2.5] and then (-1, 0.1].
			if (ptime > newTime) {
				UpdateEffects(realState.length + 0.5f);
				ptime = -1;
			}
			
			float pPercent = ptime     / realState.length;
			float nPercent = newTime / realState.length;

			for (int i = realEffects.Length - 1; i >= 0; --i) {
				EffectData ed = realEffects[i];
				// The window excludes the previous time and includes the new one, so each crossing
				// fires once.
				bool active = ed.timeIsPercent ? 
								ed.time > pPercent && ed.time <= nPercent :
								ed.time > ptime && ed.time <= newTime;
				if (active && ed.chance > 0.0f && Random.value > ed.chance) {
					active = false;
				}
				if (active) {
					if (ed.effect != null) {
						BaseQuickEffect.EffectData qdata = MakeQuickEffectData();
						EffectFactory.Instance.PlayQuickEffect(ed.effect, qdata);
					}
					if (ed.soundEffect != null) {
						Vector3 pos = (owner != null) ? owner.WorldPosition : ownerTransform.position;
						System.Object context = (owner != null) ? (System.Object)owner.SoundContext : (System.Object)ownerTransform;
						SoundPlayer.Instance.PlayPositionedSound(ed.soundEffect, pos, context);
					}
				}
			}
			prevTime = newTime;
		}
		
		public void Update() {
			if (realEffects != null && (ownerTransform != null || owner != null)) {
				if (!isDone) {
					// Looping clips keep counting time past the length, so Repeat wraps it and a
					// wrap shows up as time going back in UpdateEffects.
					float time = isLoop ? Mathf.Repeat(realState.time, realState.length) : realState.time;
					UpdateEffects(time);
				}
			}
		}
	}
	
	[SerializeField]
	private AnimationData[] _anims;
	[SerializeField]
	private UnityEngine.Animation _realAnim;

	private AnimatorState currentAnim;
	
	List<AnimatorState> prevStates = new List<AnimatorState>();
	bool currentPauseState = false;
	
	void IPauseListener.PauseChanged(bool pause) {
		// Stored so that states started later adopt the current pause in StartState.
		currentPauseState = pause;
		if (currentAnim != null) {
			currentAnim.paused = pause;
		}
	}
	
	void IUpdatable.UpdateObject() {
		if (currentAnim == null) {
			// Nothing to poll; StartState re-enables the component on the next play.
			enabled = false;
			return;
		}
		currentAnim.Update();
		if (currentAnim.isDone) {
			AnimationData lastData = currentAnim.PrivData as AnimationData;
			currentAnim = null;
			if(lastData != null && !string.IsNullOrEmpty(lastData.NextAnim)) {
				// PlayAnim clears the push stack, so a chained animation cannot be popped back.
				PlayAnim(lastData.NextAnim);
			}
		}
	}
	
	Animation savedRealAnim = null;
	private Animation RealAnim {
		get {
			// Cached after the first lookup; without an assigned component, it is looked up among
			// this object's children.
			if (savedRealAnim == null) {
				if (_realAnim != null) {
					savedRealAnim = _realAnim;
				} else {
					savedRealAnim = gameObject.GetComponentInChildrenAll<Animation>();
				}
			}
			return savedRealAnim;
		}
	}
	
	public Entity RealEntity { get; set; }
	
	private AnimationData GetAnimData(string anim) {
		for (int i = 0; i < _anims.Length; ++i) {
			if (_anims[i].Name == anim) {
				return _anims[i];
			}
		}
		return null;
	}
	
	private void StartState(AnimationData data, AnimatorState outState) {
		if(currentAnim != null) {
			// The outgoing state's continuous effect stops when switching states or when this one
			// restarts. Replaying the same non-restarting state keeps it alive.
			if (currentAnim != outState || data == null || data.Restart) {
				currentAnim.Stop();
			}
		}
		
		Animation raltAnim = RealAnim;
		
		string animName = data != null ? data.AnimName : outState.anim;
		if(raltAnim.IsPlaying(animName)) {
			// Stop halts and rewinds all clips on the Animation, so Play restarts this one from
			// its beginning.
			if (data == null || data.Restart == true) {
				raltAnim.Stop();
			}
		}
		
		bool doStart = currentAnim != outState || data == null || data.Restart;
		currentAnim = outState;
		if (currentAnim != null && doStart) {
			currentAnim.Start();
		}
		
		raltAnim.Play(animName);
			
		// Enabling resumes UpdateObject polling.
		enabled = true;
		if (currentAnim != null) {
			currentAnim.paused = currentPauseState;
		}
	}
	
	private AnimatorState DoPlayAnim(string anim, int variation) {
		Animation raltAnim = RealAnim;
		
		float speedMul = 1.0f;
		string realAnim = anim;
		AnimationData animData = GetAnimData(anim);
		AnimatorState aState = null;
		if (animData != null) {
			realAnim = animData.AnimName;
			speedMul = animData.Speed;
			aState = animData.StoredState; 
		}
		
		if (aState == null) {
			// With no clip of that name, nothing starts and null is returned.
			AnimationState state = raltAnim[realAnim];
			if (state == null)
				return null;
			
			Entity realOwner  = RealEntity;
			// Without an entity, effects and sounds are positioned from this transform.
			Transform realTrans = (realOwner     != null) ? realOwner.RealTransform : transform;
			
			// States for names without AnimationData are not cached, so each play builds a new
			// one.
			aState = new AnimatorState(state, anim, speedMul, animData, realOwner, realTrans);
			if (animData != null) {
				animData.StoredState = aState;
			}
		}
		
		StartState(animData, aState);
		return aState;
	}
	
	public AnimatorState PlayAnim(string anim, int variation = 0) {
		prevStates.Clear();
		return DoPlayAnim(anim, variation);
	}
	
	public AnimatorState PushAnim(string anim, int variation = 0) {
		AnimatorState bState = currentAnim;
		AnimatorState state = DoPlayAnim(anim, variation);
		if (state != null) {
			// The displaced state, which may be null, is recorded only when the new animation
			// actually started.
			prevStates.Add(bState);
		}
		return state;
	}
	
	public AnimatorState PopAnim(AnimatorState anim) {
		// The popped state may be the current one or one buried in the stack. A buried one is
		// removed, and either way the top of the stack is then resumed.
		bool found = anim == currentAnim;
		//not most recen
		if (!found) {
			for (int i = prevStates.Count - 1; i >= 0; --i) {
				if (prevStates[i] == anim) {
					prevStates.RemoveAt(i);
					found = true;
					break;
				}
			}
		}
		if (found && prevStates.Count > 0) {
			AnimatorState state = prevStates[prevStates.Count - 1];
			prevStates.RemoveAt(prevStates.Count - 1);
			// A null entry means nothing was playing before the push; it is consumed without
			// starting anything.
			if (state == null) {
				return null;
			}
			
			AnimationData data = (AnimationData)state.PrivData;
			StartState(data, state);
			
			return state;
		}
		return null;
	}
	
	public void Sample() {
		RealAnim.Sample();
	}
	
	public void Stop() {
		RealAnim.Stop();
	}
	
	public bool IsPlaying {
		// Cleared by UpdateObject once the current state reports done.
		get { return currentAnim != null; }
	}
}
