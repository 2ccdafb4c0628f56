/*
 * Advances a ParticleSystem from FixedUpdate: while marked playing, each step simulates
 * Time.deltaTime without restarting. Play, Stop and Pause keep the flag in step with the system.
 */
using UnityEngine;

public class FixedParticleUpdater : MonoBehaviour
{
    private ParticleSystem particles;
    private bool isPlaying;

    void Awake()
    {
        particles = GetComponent<ParticleSystem>();
        if (particles.playOnAwake)
            Play();
        else
            Stop();
    }

    public void Play()
    {
        particles.Play();
        isPlaying = true;
    }

    public void Stop()
    {
        isPlaying = false;
        particles.Stop();
    }

    public void Pause()
    {
        isPlaying = false;
        particles.Pause();
    }

    public void Emit(int n)
    {
        particles.Emit(n);
    }

    public bool IsPlaying { get { return isPlaying; } }

    void FixedUpdate()
    {
        if (isPlaying)
            particles.Simulate(Time.deltaTime, true, false);
    }
}
