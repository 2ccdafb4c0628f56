/*
 * Plays the particle system on this object at the effect position, optionally facing the normal.
 * It disables itself once the particles finish and forwards pause changes to them.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Quick/Simple quick particle")]
public class SimpleQuickParticleEffect : BaseQuickEffect, IBaseUpdateable, IPauseListener {

	[SerializeField]
	private bool _rotateToNormal;
	[SerializeField]
	private Vector3 _upVector = Vector3.up;

	private ParticleInterface particles;

	void IPauseListener.PauseChanged(bool pause) {
		if (pause) {
			particles.Pause();
		} else {
			particles.Resume();
		}
	}

	private void Awake() {
		particles = new ParticleInterface(gameObject, true);
	}

	private void Update() {
		if (!particles.IsAlive()) {
			Disable();
		}
	}

	protected override void DoEnable(EffectData data) {
		transform.position = data.pos;
		// Reset first so a rotation from an earlier play does not linger.
		transform.localRotation = Quaternion.identity;
		// Normals shorter than about 0.35 (squared length 0.125) keep the identity rotation.
		if (_rotateToNormal && data.normal.sqrMagnitude > 0.125f) {
			transform.localRotation = Quaternion.LookRotation(data.normal, _upVector);
		}
		particles.Play();
	}

	protected override void DoDisable() {
		particles.Stop();
		particles.Clear();
	}
}
