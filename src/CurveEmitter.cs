/*
 * Emits particles along a 3D path built from three curves, one per axis vector, at a random curve
 * parameter t in 0..1. Velocity mixes a push along the path's tangent, a push perpendicular to it
 * and a random spread, then scales by the system's start speed.
 */
using System;
using static AdvancedParticles;
using UnityEngine;

[Serializable]
public class CurveEmitter : ParticleEmitter {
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
	[SerializeField]
	private float _tangentSpeed;
	[SerializeField]
	private float _normalSpeed = 1f;
	[SerializeField]
	private float _randomSpeed;
	[SerializeField]
	private float _minLifetime = 1f;
	[SerializeField]
	private float _minSpeed = 1f;
	[SerializeField]
	private float _minRotation = 1f;

	public override ParticleSystem.Particle Create(ParticleSystem partSystem) {
		var part = new ParticleSystem.Particle();
		var t = UnityEngine.Random.value;
		var vel = Vector3.zero;
		if (_tangentSpeed != 0f ||
			_normalSpeed != 0f) {
			// The tangent uses only the x and y curves, and crossing it with _zAxis gives the
			// in-plane normal; for tangent (1,0,0) and z forward, the normal push is (0,-1,0).
			var tan = (_xAxis*MathUtility.GetCurveTangent(_xCurve, t) +
					   _yAxis*MathUtility.GetCurveTangent(_yCurve, t));
			if (_tangentSpeed != 0f) {
				vel += tan*_tangentSpeed;
			}
			if (_normalSpeed != 0f) {
				vel += Vector3.Cross(tan, _zAxis)*_normalSpeed;
			}
		}
		if (_randomSpeed != 0f) {
			vel += UnityEngine.Random.insideUnitSphere*_randomSpeed;
		}
		part.position = (_xAxis*_xCurve.Evaluate(t) + _yAxis*_yCurve.Evaluate(t) +
						 _zAxis*_zCurve.Evaluate(t));
		// Each _min field is the lower bound of a random factor up to 1, so _minSpeed 0.5 gives 50
		// to 100 percent of the computed speed.
		part.velocity = vel*partSystem.startSpeed*
						UnityEngine.Random.Range(_minSpeed, 1f);
		part.rotation = partSystem.startRotation*
							 UnityEngine.Random.Range(_minRotation, 1f);
		part.size = partSystem.startSize;
		part.startLifetime = part.lifetime = partSystem.startLifetime*
											 UnityEngine.Random.Range(_minLifetime, 1f);
		part.color = partSystem.startColor;
		return part;
	}
}
