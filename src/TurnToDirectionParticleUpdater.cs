/*
 * Rotates every particle to face along its velocity in the plane of _xAxis and _yAxis, using atan2
 * of the velocity's components on those axes, in degrees; velocity along _yAxis alone gives 90.
 */
using System;
using static AdvancedParticles;
using UnityEngine;

[Serializable]
public class TurnToDirectionParticleUpdater : ParticleUpdater {
	[SerializeField]
	private Vector3 _xAxis = Vector3.forward;
	[SerializeField]
	private Vector3 _yAxis = Vector3.up;

	public override void Update(ParticleSystem partSystem,
		ParticleSystem.Particle[] buffer, int numParts, float dt) {
		for (int i = numParts - 1; i >= 0; --i) {
			ParticleSystem.Particle curParticle = buffer[i];
			curParticle.rotation = Mathf.Atan2(Vector3.Dot(_yAxis, curParticle.velocity),
				Vector3.Dot(_xAxis, curParticle.velocity))*Mathf.Rad2Deg;
			buffer[i] = curParticle;
		}
	}
}
