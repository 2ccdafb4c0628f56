/*
 * Moves every live particle on each update to the point on a three-curve path that matches its
 * age, overriding whatever position the system would give it.
 */
using System;
using static AdvancedParticles;
using UnityEngine;

[Serializable]
public class CurveParticleUpdater : ParticleUpdater {
	[SerializeField]
	private AnimationCurve _xCurve;
	[SerializeField]
	private AnimationCurve _yCurve;
	[SerializeField]
	private AnimationCurve _zCurve;
	[SerializeField]
	private Vector3 _xAxis = Vector3.right;
	[SerializeField]
	private Vector3 _yAxis = Vector3.up;
	[SerializeField]
	private Vector3 _zAxis = Vector3.forward;

	public override void Update(ParticleSystem partSystem,
		ParticleSystem.Particle[] buffer, int numParts, float dt) {
		for (int i = numParts - 1; i >= 0; --i) {
			ParticleSystem.Particle curParticle = buffer[i];
			// This is normalized age, 0 at birth and 1 at death; with lifetime 0.75 left of a
			// startLifetime of 3, t is 0.75.
			var curT = 1f - curParticle.lifetime/curParticle.startLifetime;
			curParticle.position = (_xAxis*_xCurve.Evaluate(curT) +
									_yAxis*_yCurve.Evaluate(curT) +
									_zAxis*_zCurve.Evaluate(curT));
			buffer[i] = curParticle;
		}
	}
}
