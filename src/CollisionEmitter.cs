/*
 * Particle emitter that spawns each particle at a random point in a box with half-extents
 * _emitBox, then traces along _traceVector and puts the particle on the first surface hit, or at
 * the trace end when nothing is hit.
 */
using System;
using static AdvancedParticles;
using UnityEngine;

[Serializable]
public class CollisionEmitter : ParticleEmitter {
	[SerializeField]
	private Vector3 _emitBox = Vector3.zero;
	[SerializeField]
	private Vector3 _traceVector = Vector3.down;
	[SerializeField]
	private LayerMask _traceLayer;

	public override ParticleSystem.Particle Create(ParticleSystem partSystem) {
		var part = new ParticleSystem.Particle {
			velocity = partSystem.transform.forward*partSystem.startSpeed,
			rotation = partSystem.startRotation,
			size = partSystem.startSize,
			lifetime = partSystem.startLifetime,
			startLifetime = partSystem.startLifetime,
			color = partSystem.startColor,
		};
		var sPoint = new Vector3(UnityEngine.Random.Range(-_emitBox.x, _emitBox.x),
			UnityEngine.Random.Range(-_emitBox.y, _emitBox.y),
			UnityEngine.Random.Range(-_emitBox.z, _emitBox.z));
		// In world simulation the box is centred on the system's position; otherwise the point
		// stays relative to the system.
		if (partSystem.simulationSpace == ParticleSystemSimulationSpace.World) {
			sPoint += partSystem.transform.position;
		}
		BC_TraceHit hit;
		if (BC_Tracing.Instance.RayCast(sPoint, sPoint + _traceVector, out hit, _traceLayer)) {
			// The point is stepped 0.01 back against the normal so the particle sits just behind
			// the hit surface.
			part.position = hit.point - hit.normal*0.01f;
		} else {
			part.position = sPoint + _traceVector;
		}
		return part;
	}
}
