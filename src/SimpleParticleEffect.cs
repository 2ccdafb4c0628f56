/*
 * Drives a particle system for a pooled effect, moving to the target each late update while
 * particles play and pausing with the game. Emission is held off on the enable frame and switched
 * on at the first update. Stopping can be delayed by _unityFrameCnt updates before the system
 * stops and emission turns off. The effect disables itself once the system is neither playing nor
 * alive, and stops when its target is gone or inactive.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Base/Simple particles")]
public class SimpleParticleEffect : BaseEffect, ILateUpdatable, IPauseListener {
	[SerializeField]
	private bool _scaleEmissionRate;
	[SerializeField]
	public bool _immediateStop;
	[SerializeField]
	private bool _extraUnityFix;
	[SerializeField]
	private int _unityFrameCnt;
	private ParticleInterface particles;
	private Transform followTransform;
	private float baseEmission;
	private bool wasStarted;
	private bool wasStopped;
	private int stopFrames;

	void IPauseListener.PauseChanged(bool pause) {
		if (pause) {
			particles.Pause();
		} else {
			particles.Resume();
		}
	}

	void ILateUpdatable.LateUpdateObject() {
		if (particles.IsPlaying && followTransform != null && followTransform.gameObject.activeInHierarchy) {
			transform.position = followTransform.position;
		}
	}

	protected override void Awake() {
		base.Awake();
		particles = new ParticleInterface(gameObject);
		// The configured rate is kept so that power always scales from it; power 2 doubles the
		// base rate rather than compounding.
		baseEmission = particles.EmissionRate;
	}

	private void SetEmissionRate(float rate) {
		particles.EmissionRate = rate;
	}

	protected override void DoEnable(EffectData data) {
		followTransform = data.target;
		if (followTransform != null) {
			transform.position = followTransform.position;
		}
		particles.Clear();
		particles.Play();
		if (_scaleEmissionRate) {
			SetEmissionRate(baseEmission*data.power);
		}
		particles.EnableEmission = false;
		wasStarted = true;
		wasStopped = false;
		stopFrames = 0;
	}

	protected override void DoStop() {
		if (followTransform != null && followTransform.gameObject.activeInHierarchy) {
			transform.position = followTransform.position;
		}
		// When a frame count is set, stopping the system is left to DoUpdate after the countdown.
		if (_unityFrameCnt <= 0) {
			particles.Stop();
		}
		wasStarted = false;
		wasStopped = true;
		stopFrames = _unityFrameCnt;
		if (_immediateStop) {
			Disable();
		}
	}

	protected override void DoDisable() {
		particles.Stop();
		particles.Clear();
		wasStarted = false;
	}

	protected override void DoSetPower(float value) {
		if (_scaleEmissionRate) {
			SetEmissionRate(value*baseEmission);
		}
	}

	protected override void DoUpdate() {
		if (wasStarted) {
			particles.EnableEmission = true;
			if (_extraUnityFix) {
				particles.Stop();
				particles.Play();
			}
			wasStarted = false;
			return;
		} else if (wasStopped && stopFrames-- <= 0) {
			if (_unityFrameCnt > 0) {
				particles.Stop();
			}
			particles.EnableEmission = false;
			wasStopped = false;
		}
		if (!particles.IsPlaying && !particles.IsAlive()) {
			Disable();
		}
		if (followTransform == null || !followTransform.gameObject.activeInHierarchy) {
			Stop();
		}
	}
}
