/*
 * Sets each live particle's position and velocity directly from its age, placing it on a flat
 * spiral spanned by two axes. The radius grows linearly while the particle turns _turns times over
 * the system's startLifetime. Inverted mode measures from remaining lifetime instead of age, so
 * particles run from the outer edge inward.
 */
using UnityEngine;

// spiral particle updater
[System.Serializable]
public class SpiralParticleUpdater : AdvancedParticles.ParticleUpdater {
	[SerializeField] float _radius = 0.5f;
	[SerializeField] float _turns = 2f;
	[SerializeField] Vector3 _xAxis = Vector3.right;
	[SerializeField] Vector3 _yAxis = Vector3.up;
    [SerializeField] bool _invert = false;
	public override void Update (ParticleSystem partSystem, ParticleSystem.Particle[] buffer, int numParts, float dt) {
        float radius = _radius;
		float oneOverLife = 1 / partSystem.startLifetime;
		// The angle advances at _turns full turns per system lifetime. With 2 turns and a lifetime
		// of 2 seconds, that is about 6.28 radians per second, and with radius 0.5 the spiral
		// widens by 0.25 per second.
		float frequency = _turns * 6.28f * oneOverLife;
		float radOverLife = (radius) * oneOverLife;
		var xAxis = _xAxis;
		var yAxis = _yAxis;
        if (_invert) {
            for (int i = numParts - 1; i >= 0; i--) {
			    var part = buffer[i];
			    var inv = part.lifetime;
			    var radDist = radOverLife * inv;
			    var sin = Mathf.Sin(inv * frequency);
			    var cos = Mathf.Cos(inv * frequency);
			    // The velocity is the derivative of the position below: radial growth plus
			    // tangential speed. It is negated because remaining lifetime falls as the particle
			    // ages.
			    var vel = ((xAxis) * cos + (yAxis) * sin) * radOverLife + radDist * frequency * ((xAxis) * -sin + (yAxis) * cos);
                part.velocity = -vel;
			    part.position = radDist * ((xAxis) * cos + (yAxis) * sin);
			    buffer[i] = part;
		    }
        } else {
		    for (int i = numParts - 1; i >= 0; i--) {
			    var part = buffer[i];
			    // A particle aged 1 second under the settings above lands about 0.25 along xAxis
			    // after one full turn.
			    var inv = part.startLifetime - part.lifetime;
			    var radDist = radOverLife * inv;
			    var sin = Mathf.Sin(inv * frequency);
			    var cos = Mathf.Cos(inv * frequency);
			    var vel = ((xAxis) * cos + (yAxis) * sin) * radOverLife + radDist * frequency * ((xAxis) * -sin + (yAxis) * cos);
                part.velocity = vel;
			    part.position = radDist * ((xAxis) * cos + (yAxis) * sin);
			    buffer[i] = part;
		    }
        }
	}
}
