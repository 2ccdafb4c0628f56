// Part of the engine stand-in: particle systems. Nothing is drawn, but the particles are real: whenever
// the system is looked at, it catches up with game time (Time.time) as the engine's update would:
// particles move by their velocity and age, dead ones go, and a playing system emits at emissionRate.
// The first look at a system that plays on awake starts it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public float rotation;
            public float size;
            public float startLifetime;
            /// <summary>The time left to live.</summary>
            public float lifetime;
            public Color32 color;

        }

        public bool playOnAwake = true;
        public bool loop = true;
        public float duration = 5f;
        public bool enableEmission = true;
        public float emissionRate = 10f;
        public float startDelay;
        public float startLifetime = 5f;
        public float startSpeed = 5f;
        public float startSize = 1f;
        public float startRotation;
        public Color startColor = Color.white;
        public ParticleSystemSimulationSpace simulationSpace;
        readonly Runtime runtime = new Runtime();

        class Runtime
        {
            public bool touched, playing, paused;
            public float time, lastSync, toEmit;
            public readonly List<Particle> particles = new List<Particle>();
        }

        void Sync()
        {
            float now = Time.time;
            if (!runtime.touched)
            {
                runtime.touched = true;
                runtime.lastSync = now;
                if (playOnAwake && gameObject.activeInHierarchy && !Engine.IsAsset(gameObject)) Begin();
            }
            float dt = now - runtime.lastSync;
            runtime.lastSync = now;
            if (runtime.paused || dt <= 0f || !gameObject.activeInHierarchy) return;
            Advance(dt);
        }

        void Begin()
        {
            runtime.touched = true;
            runtime.playing = true;
            runtime.paused = false;
            runtime.time = 0f;
            runtime.toEmit = 0f;
        }

        void Advance(float dt)
        {
            List<Particle> ps = runtime.particles;
            for (int i = ps.Count - 1; i >= 0; i--)
            {
                Particle p = ps[i];
                p.lifetime -= dt;
                p.position += p.velocity * dt;
                if (p.lifetime <= 0f) ps.RemoveAt(i);
                else ps[i] = p;
            }
            if (!runtime.playing) return;
            runtime.time += dt;
            if (enableEmission && runtime.time >= startDelay)
            {
                runtime.toEmit += emissionRate * Mathf.Min(dt, runtime.time - startDelay);
                int n = (int)runtime.toEmit;
                runtime.toEmit -= n;
                Add(n);
            }
            if (!loop && runtime.time >= startDelay + duration) runtime.playing = false;
        }

        /// <summary>
        /// Every particle added here gets the same position and velocity, and nothing caps how many
        /// there are. Unity spreads new particles through its shape module, a cone by default, and
        /// stops adding them at maxParticles, 1000 by default.
        /// </summary>
        void Add(int count)
        {
            bool world = simulationSpace == ParticleSystemSimulationSpace.World;
            Vector3 position = world ? transform.position : Vector3.zero;
            Vector3 velocity = (world ? transform.forward : Vector3.forward) * startSpeed;
            for (int i = 0; i < count; i++)
                runtime.particles.Add(new Particle
                {
                    position = position,
                    velocity = velocity,
                    rotation = startRotation,
                    size = startSize,
                    startLifetime = startLifetime,
                    lifetime = startLifetime,
                    color = startColor
                });
        }

        ParticleSystem[] Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }

        /// <summary>Starts the system, or resumes it when paused.</summary>
        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem s in Systems(withChildren))
            {
                s.Sync();
                if (s.runtime.paused) s.runtime.paused = false;
                else if (!s.runtime.playing) s.Begin();
            }
        }

        /// <summary>Stops emitting; the particles live on until they die.</summary>
        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem s in Systems(withChildren))
            {
                s.Sync();
                s.runtime.playing = s.runtime.paused = false;
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem s in Systems(withChildren))
            {
                s.Sync();
                s.runtime.paused = true;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem s in Systems(withChildren))
            {
                s.Sync();
                s.runtime.particles.Clear();
            }
        }

        /// <summary>Advances the system by t seconds at once (from a fresh start when restart is set), then leaves it paused.</summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            foreach (ParticleSystem s in Systems(withChildren))
            {
                s.Sync();
                if (restart)
                {
                    s.runtime.particles.Clear();
                    s.Begin();
                }
                s.Advance(t);
                s.runtime.paused = true;
            }
        }

        public void Emit(int count)
        {
            Sync();
            Add(count);
        }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem s in Systems(withChildren))
            {
                s.Sync();
                if (s.runtime.playing || s.runtime.particles.Count > 0) return true;
            }
            return false;
        }

        public bool isPlaying { get { Sync(); return runtime.playing && !runtime.paused; } }

        public int particleCount { get { Sync(); return runtime.particles.Count; } }

        public int GetParticles(Particle[] particles)
        {
            Sync();
            int n = Mathf.Min(particles.Length, runtime.particles.Count);
            runtime.particles.CopyTo(0, particles, 0, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            Sync();
            runtime.particles.Clear();
            for (int i = 0; i < Mathf.Min(size, particles.Length); i++)
                if (particles[i].lifetime > 0f) runtime.particles.Add(particles[i]);
        }
    }
}
