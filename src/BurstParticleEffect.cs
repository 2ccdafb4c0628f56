/*
 * Emits a one-shot particle burst at the effect position and disables itself once no particle in
 * the hierarchy is still alive. Awake builds the ParticleInterface. DoEnable places and optionally
 * orients the object, picks a count and emits it. Update polls liveness, and pause changes are
 * forwarded to the particles.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Quick/Particle burst")]
public class BurstParticleEffect : BaseQuickEffect, IBaseUpdateable, IPauseListener {
	[SerializeField] int _minCount = 1;
	[SerializeField] int _maxCount = 1;
	[SerializeField] Vector3 _upVector = Vector3.up;
	[SerializeField] bool _rotateToNormal;
	[SerializeField] bool _usePower;

	ParticleInterface particles;

	void IPauseListener.PauseChanged(bool pause) {
		if(particles != null) {
			if(pause) {
				particles.Pause();
			} else {
				particles.Resume();
			}
		}
	}

	void Awake() {
		particles = new ParticleInterface(gameObject);
	}

	protected override void DoEnable(EffectData data) {
		transform.position = data.pos;
		transform.localRotation = Quaternion.identity;
		// Normals shorter than about 0.35 are treated as absent, so the rotation stays identity
		// rather than being built from a near-zero direction.
		if(_rotateToNormal && data.normal.sqrMagnitude > 0.125f) {
			transform.localRotation = Quaternion.LookRotation(data.normal, _upVector);
		}
		int count;
		if(_usePower) {
			// Power picks the count linearly and truncates it, e.g. min 2, max 10, power 0.5 gives
			// 6.
			count = (int)Mathf.Lerp(_minCount, _maxCount, data.power);
		} else {
			// The integer Random.Range excludes _maxCount unless both bounds are equal, so 1 and 1
			// still emits 1.
			count = Random.Range(_minCount, _maxCount);
		}
		particles.Emit(count);
	}

	protected override void DoDisable() {
		particles.Stop();
		particles.Clear();
	}

	void Update() {
		if(!particles.IsAlive()) {
			Disable();
		}
	}
}
