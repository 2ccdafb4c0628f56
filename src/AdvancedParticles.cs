/*
 * Drives the ParticleSystem on the same object, and can take over both its emission and the motion
 * of its live particles. When an emit mode is set, particles are counted out by a timer, either at
 * a steady rate or in bursts each loop period. The chosen emitter then builds them and appends
 * them to the live particles. When an update mode is set, every frame all live particles are
 * copied into one shared buffer. The chosen updater rewrites them there, and the buffer is written
 * back. Play turns off the system's own emission whenever a custom emitter is active, so only one
 * source emits.
 */
using UnityEngine;

// creates advanced particles
[ExecuteInEditMode]
[AddComponentMenu("Ittle 2/Effects/Advanced particles")]
public class AdvancedParticles : MonoBehaviour {
	// parent
	[System.Serializable]
	public abstract class ParticleUpdater {
		public abstract void Update (ParticleSystem partSystem, ParticleSystem.Particle[] buffer, int numParts, float dt);
	}

	public abstract class ParticleEmitter {
		public abstract ParticleSystem.Particle Create (ParticleSystem partSystem);
	}

	public enum UpdateMode {
		None,
		Spiral,
		Curve,
		TurnToDirection
	}

	public enum EmitMode {
		None,
		Curve,
		Collision
	}

	// should we override emission?
	public bool OverridesEmit {
		get { return _emitMode != EmitMode.None; }
	}

	// for emitting with like lerping
	[SerializeField] int _particlesPerSec = 10;

	public int EmissionRate {
		get { return _particlesPerSec; }
		set { _particlesPerSec = value; }
	}


	[SerializeField] EmitMode _emitMode;
	// should the particles emit in bursts?
	[SerializeField] bool _burstEmit = false;
	[SerializeField] SpiralParticleUpdater _spiralUpdater;
	[SerializeField] CurveParticleUpdater _curveUpdater;
	[SerializeField] TurnToDirectionParticleUpdater _turnUpdater;
	[SerializeField] CurveEmitter _curveEmitter;
	[SerializeField] CollisionEmitter _collEmitter;

	float timer;

	ParticleSystem particles;
	[SerializeField] UpdateMode _mode = UpdateMode.Spiral;
	ParticleSystem.Particle[] particleBuffer;

	ParticleSystem Particles {
		get {
			if (particles == null) {
				particles = GetComponent<ParticleSystem>();
			}
			return particles;
		}
	}

	/// <summary>
	/// Grows the shared buffer to fit the live count plus `additional` free slots. When an existing
	/// buffer is too small, the new one is twice the needed size: 30 live plus 5 new against 20
	/// slots gives 70. The buffer is never shrunk.
	/// </summary>
	ParticleSystem.Particle[] GetBuffer (int additional = 0) {
		if (particleBuffer == null) {
			particleBuffer = new ParticleSystem.Particle[Particles.particleCount + additional];
		} else if (particleBuffer.Length < Particles.particleCount + additional) {
			particleBuffer = new ParticleSystem.Particle[(Particles.particleCount + additional) * 2];
		}
		return particleBuffer;
	}

	// gets the updater
	ParticleUpdater GetUpdater () {
		if (_mode == UpdateMode.Spiral) {
			return _spiralUpdater;
		} else if (_mode == UpdateMode.Curve) {
			return _curveUpdater;
		} else if (_mode == UpdateMode.TurnToDirection) {
			return _turnUpdater;
		} else {
			return _spiralUpdater;
		}
	}

	/// <summary>
	/// EmitMode.None falls back to the curve emitter, but neither Emit nor DoUpdate asks for an
	/// emitter in that mode.
	/// </summary>
	ParticleEmitter GetEmitter () {
		if (_emitMode == EmitMode.Curve) {
			return _curveEmitter;
		} else if (_emitMode == EmitMode.Collision) {
			return _collEmitter;
		} else {
			return _curveEmitter;
		}
	}

	[SerializeField] float _burstLoop = 1;
	[SerializeField] bool _playOnAwake = true;
	bool isPlaying = true;
	void Awake () {
		// With _playOnAwake off, the ParticleSystem may still run, but the timer-driven emission
		// waits until Play is called.
		isPlaying = _playOnAwake;
	}

	public void Play () {
		Particles.Play();
		// start with emission off
		var emit = GetEmitter();
		if (emit != null && OverridesEmit) {
			Particles.enableEmission = false;
		}
		isPlaying = true;
		// The delay is spent from the same timer as emission. In steady mode that timer falls by
		// dt times the rate, so a 1 second delay at 10 per second lasts only 0.1 seconds.
		timer = Particles.startDelay;
	}

	public void Stop () {
		Particles.Stop();
		isPlaying = false;
	}

	public void Clear () {
		Particles.Clear();
	}

	public void Pause () {
		Particles.Pause();
		// Disabling the component stops Update, so neither emission nor the updater runs until
		// Resume re-enables it.
		enabled = false;
	}

	public void Resume () {
		Particles.Play();
		enabled = true;
	}

	// emits certain number
	public void Emit (int num) {
		if (_emitMode != EmitMode.None) {
			// custom emit
			var buffer = GetBuffer(num);
			var parts = Particles;
			int count = parts.GetParticles(buffer);
			var emitter = GetEmitter();
			for (int i = 0; i < num; i++) {
				buffer[count + i] = emitter.Create(parts);
			}
			// Writing count + num particles back is what adds the new ones to the system.
			parts.SetParticles(buffer, count + num);
			// restart?
			if (!parts.isPlaying) {
				parts.Play();
			}
		} else {
			// default
			Particles.Emit(num);
		}
	}

	void UpdateParticles (float dt) {
		var buffer = GetBuffer();
		var parts = Particles;
		int numParts = parts.GetParticles(buffer);
		var updater = GetUpdater();
		updater.Update(parts, buffer, numParts, dt);
		parts.SetParticles(buffer, numParts);
	}

	void DoUpdate (float dt) {
		// only if playing?
		if (Particles.isPlaying) {
			if (isPlaying) {
				if (_particlesPerSec > 0 && _emitMode != EmitMode.None) {
					if (_burstEmit) {
						timer -= dt;
						int count = 0;
						// Each pass queues one burst and moves the timer on by the loop period,
						// which is never less than 1 second. With loop 1, a timer of 0.2 and dt
						// 2.5, the timer goes -2.3, -1.3, -0.3, 0.7, giving 3 bursts of
						// _particlesPerSec particles.
						while (timer < 0) {
							timer += Mathf.Max(1f, _burstLoop);
							count++;
						}
						if (count > 0) {
							Emit(count * _particlesPerSec);
						}
					} else {
						// Here the timer counts particles, not seconds. At 10 per second, dt 0.25
						// and a timer of 0, it drops to -2.5 and climbs back to 0.5, emitting 3
						// now and carrying the half particle forward.
						timer -= dt * _particlesPerSec;
						int count = 0;
						while (timer < 0) {
							count++;
							timer += 1;
						}
						if (count > 0) {
							Emit(count);
						}
					}
				}
			} else {
				// Resetting the timer while stopped keeps a backlog from being emitted all at once
				// when playback resumes.
				timer = 0;
			}
			// custom update
			if (_mode != UpdateMode.None) {
				// The updater still runs after Stop as long as the ParticleSystem itself is
				// playing, so particles already alive keep their custom motion.
				UpdateParticles(dt);
			}
		} else {
			timer = 0;
		}
	}

	void Update () {
		// always call this for UI
		DoUpdate(Time.deltaTime);
	}
}
