/*
 * Particle effect that follows a target transform. DoEnable snaps to the target and starts the
 * particles with emission off, the next DoUpdate turns emission on, and DoStop stops emitting so
 * existing particles can finish. While particles play and the target is active, each late update
 * copies the target's position, and optionally a rotation built from _forward and _up. The effect
 * stops itself when the target is missing or inactive, disables itself once no particles remain,
 * and can scale emission with effect power.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Base/Transform particles")]
public class TransformParticleEffect : BaseEffect, IBaseUpdateable, ILateUpdatable, IPauseListener
{
  [SerializeField]
  private Vector3 _forward = Vector3.forward, _up = Vector3.up;
  [SerializeField]
  private bool _useTargetRotation;
  [SerializeField]
  private bool _scaleEmission;

  private ParticleInterface particles;
  private Transform followTransform;
  private float baseEmission;
  private bool wasStarted, wasStopped;

  void IPauseListener.PauseChanged(bool pause)
  {
    if (particles != null)
      if (pause)
        particles.Pause();
      else
        particles.Resume();
  }

  void ILateUpdatable.LateUpdateObject()
  {
    if (particles.IsPlaying && followTransform != null && followTransform.gameObject.activeInHierarchy)
    {
      transform.position = followTransform.position;
      if (_useTargetRotation)
      {
        var up = followTransform.TransformDirection(_up);
        var fwd = followTransform.TransformDirection(_forward);
        transform.rotation = Quaternion.LookRotation(fwd, up);
                
      }
    }
  }

  protected override void Awake()
  {
    base.Awake();

    particles = new ParticleInterface(gameObject, true);
    // The rate read at Awake is the unit that power multiplies: power 2 doubles it.
    baseEmission = particles.EmissionRate;
  }

  void SetEmissionRate(float rate)
  {
    particles.EmissionRate = rate;
  }

  protected override void DoEnable(EffectData data)
  {
    followTransform = data.target;
    if (followTransform != null)
      transform.position = followTransform.position;

    particles.Play();
    if (_scaleEmission)
      SetEmissionRate(data.power * baseEmission);
    particles.EnableEmission = false;
    wasStarted = true;
    wasStopped = false;
  }

  protected override void DoStop()
  {
    if (followTransform != null && followTransform.gameObject.activeInHierarchy)
      transform.position = followTransform.position;

    particles.Stop();
    wasStarted = false;
    wasStopped = true;
  }

  protected override void DoDisable()
  {
    particles.Stop();
    particles.Clear();
    wasStarted = false;
  }

  protected override void DoUpdate()
  {
    if (wasStarted)
    {
      particles.EnableEmission = true;
      wasStarted = false;
      // Returns early on the start update, so the alive and target checks begin one update later.
      return;
    }
    else if (wasStopped)
    {
      particles.EnableEmission = false;
      wasStopped = false;
    }

    // Hands back a stopped system with no live particles through Disable; the target check that
    // follows can still call Stop.
    if (!particles.IsPlaying && !particles.IsAlive())
      Disable();
    if (followTransform == null || !followTransform.gameObject.activeInHierarchy)
      Stop();
  }

  protected override void DoSetPower(float value)
  {
    if (_scaleEmission)
      SetEmissionRate(value * baseEmission);
  }

  public override void SetDirection(Vector3 dir)
  {
    transform.rotation = Quaternion.LookRotation(dir, _up);
  }
}
