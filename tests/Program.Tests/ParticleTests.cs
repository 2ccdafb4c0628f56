/*
 * Tests particle effects driven by engine time. A pooled burst and a target-following effect each
 * turn themselves off once their particles have died. AdvancedParticles uses a spiral updater, a
 * turn-to-direction updater and a curve emitter to place or rotate particles. The System helper
 * gives each effect a particle system whose particles don't move on their own, so positions come
 * only from emission and the updaters.
 */
using UnityEngine;
using Xunit;

[Collection("engine")]
public class ParticleTests
{
	static ParticleSystem System(GameObject go, float lifetime)
	{
		ParticleSystem ps = go.AddComponent<ParticleSystem>();
		ps.startLifetime = lifetime;
		// Zero start speed keeps each particle where it was emitted.
		ps.startSpeed = 0f;
		ps.emissionRate = 20f;
		return ps;
	}

	[Fact]
	public void ABurstEmitsByPowerAndEndsWhenItsParticlesDie()
	{
		TestScene.Fresh();
		BurstParticleEffect prefab = Fx.Prefab<BurstParticleEffect>("Sparks", "_minCount", 2, "_maxCount", 10, "_usePower", true);
		System(prefab.gameObject, 0.5f);
		Engine.Step();

		EffectFactory.Instance.PlayQuickEffect(prefab, new BaseQuickEffect.EffectData { pos = new Vector3(0, 1, 0), power = 0.5f });
		BurstParticleEffect burst = EffectFactory.Instance.QuickEffectRoot.GetComponentInChildren<BurstParticleEffect>();
		ParticleSystem ps = burst.GetComponent<ParticleSystem>();
		// A power of 0.5 gives 2 + (10 - 2) * 0.5 = 6 particles.
		Assert.Equal(6, ps.particleCount);
		Assert.Equal(new Vector3(0, 1, 0), burst.transform.position);
		Engine.Run(0.2f);
		Assert.True(burst.gameObject.activeSelf);
		// After 0.6 seconds in all, past the 0.5-second lifetime, every particle has died and the
		// effect turns itself off.
		Engine.Run(0.4f);
		Assert.Equal(0, ps.particleCount);
		Assert.False(burst.gameObject.activeSelf);
	}

	[Fact]
	public void ParticlesFollowTheirTargetAndTheEffectEndsItselfOnceStoppedParticlesDie()
	{
		TestScene.Fresh();
		SimpleParticleEffect prefab = Fx.Prefab<SimpleParticleEffect>("Smoke");
		System(prefab.gameObject, 0.5f).simulationSpace = ParticleSystemSimulationSpace.World;
		Transform target = new GameObject("Target").transform;
		Engine.Step();

		SimpleParticleEffect smoke = EffectFactory.Instance.CreateEffect(prefab, new BaseEffect.EffectData { target = target }).Object;
		ParticleSystem ps = smoke.GetComponent<ParticleSystem>();
		Engine.Run(0.3f);
		Assert.True(ps.particleCount > 0);
		target.position = new Vector3(3, 0, 0);
		Engine.Step();
		// The effect's transform follows the target, while world simulation space leaves already
		// emitted particles where they were.
		Assert.Equal(target.position, smoke.transform.position);

		smoke.Stop();
		int left = ps.particleCount;
		Engine.Run(0.2f);
		Assert.True(smoke.gameObject.activeSelf);
		Assert.True(ps.particleCount <= left);
		// Stopping ends emission, but the effect stays on until its last particle dies. 0.7
		// seconds after the stop is past the lifetime.
		Engine.Run(0.5f);
		Assert.False(smoke.gameObject.activeSelf);
		Assert.Equal(0, ps.particleCount);
	}

	[Fact]
	public void UpdatersPlaceParticlesOnTheirPathsAndCustomEmittersEmitAtTheirRate()
	{
		TestScene.Fresh();
		GameObject go = new GameObject("Spiral");
		go.SetActive(false);
		ParticleSystem ps = System(go, 2f);
		ps.playOnAwake = false;
		AdvancedParticles adv = go.AddComponent<AdvancedParticles>();
		SpiralParticleUpdater spiral = new SpiralParticleUpdater();
		TestScene.Set(spiral, "_turns", 1f);
		TestScene.Set(adv, "_spiralUpdater", spiral);
		TestScene.Set(adv, "_playOnAwake", false);
		go.SetActive(true);
		ParticleInterface particles = new ParticleInterface(go);
		particles.Play();
		particles.EnableEmission = false;
		// With emission off, Emit(1) makes exactly one particle to read back.
		particles.Emit(1);
		// A quarter of the lifetime in: a quarter turn out at a quarter of the radius.
		Engine.Run(0.5f);
		ParticleSystem.Particle[] buf = new ParticleSystem.Particle[1];
		ps.GetParticles(buf);
		// Age is the lifetime minus the remaining lifetime. With one turn over 2 seconds, the
		// angle is age * 6.28 / 2, and the radius grows to 0.5 by the end. At age 0.5 that is
		// about 1.57 radians at radius 0.125, so y is near 0.125 and x near 0.
		float age = 2f - buf[0].lifetime, angle = age * 6.28f / 2f, r = 0.5f * age / 2f;
		Assert.Equal(r * Mathf.Cos(angle), buf[0].position.x, 3);
		Assert.Equal(r * Mathf.Sin(angle), buf[0].position.y, 3);
		Assert.True(buf[0].position.y > 0.1f);

		// The turn updater faces each particle along its velocity: 45 degrees for (0, 1, 1).
		TestScene.Set(adv, "_turnUpdater", new TurnToDirectionParticleUpdater());
		TestScene.Set(adv, "_mode", AdvancedParticles.UpdateMode.TurnToDirection);
		buf[0].velocity = new Vector3(0, 1, 1);
		// SetParticles writes the changed velocity back, so the next step's updater sees it.
		ps.SetParticles(buf, 1);
		Engine.Step();
		ps.GetParticles(buf);
		Assert.Equal(45f, buf[0].rotation, 3);

		// A curve emitter takes over emission: 10 a second from points on its curves.
		ps.Clear();
		CurveEmitter curve = new CurveEmitter();
		TestScene.Set(curve, "_xCurve", AnimationCurve.Linear(0, 0, 1, 2));
		TestScene.Set(curve, "_yCurve", AnimationCurve.Linear(0, 1, 1, 1));
		TestScene.Set(curve, "_zCurve", AnimationCurve.Linear(0, 0, 1, 0));
		TestScene.Set(adv, "_curveEmitter", curve);
		TestScene.Set(adv, "_emitMode", AdvancedParticles.EmitMode.Curve);
		TestScene.Set(adv, "_mode", AdvancedParticles.UpdateMode.None);
		adv.Play();
		Engine.Run(1f);
		// The range of 9 to 11 allows for rounding at step boundaries.
		Assert.InRange(ps.particleCount, 9, 11);
		buf = new ParticleSystem.Particle[ps.particleCount];
		ps.GetParticles(buf);
		foreach (ParticleSystem.Particle p in buf)
		{
			Assert.InRange(p.position.x, 0f, 2f);
			// x follows the x curve from 0 to 2, and y is the constant 1 of its curve, since no
			// updater moves the particles.
			Assert.Equal(1f, p.position.y, 3);
		}
	}
}
