/*
 * Plays a hint as moving trails plus effects, then destroys itself once its effects have ended.
 * StartEffect runs forward mode: trails travel from a start point toward live target transforms
 * over _trailTime, and a hint effect is then spawned on each target. StartReverseEffect runs
 * reverse mode: trails gather from fixed points at their centre and then launch to a single
 * position. The trails and trailEffects lists stay index-aligned with the targets or points
 * through null placeholders. trailTargets is filled only when a trail-effect prefab is set, and
 * each entry is a child transform that the matching effect follows.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class HintEffectOwner : UpdateBehaviour, IUpdatable
{
	[SerializeField] private BaseEffect _hintEffect;
	[SerializeField] private BetterTrailRenderer _hintTrail;
	[SerializeField] private BaseEffect _trailEffect;

	[SerializeField] private float _trailTime = 0.5f;
	[SerializeField] private Vector3 _trailOffset = Vector3.zero;

	private Vector3 startPos;
	/// <summary>
	/// This is the caller's list, held by reference, so later changes to it are seen by
	/// UpdateTrails and UpdateForward.
	/// </summary>
	private List<Transform> targets;
	private List<TrailRef> trails = new List<TrailRef>();
	private List<PoolReference<BaseEffect>> trailEffects = new List<PoolReference<BaseEffect>>();
	private List<PoolReference<BaseEffect>> effects = new List<PoolReference<BaseEffect>> ();
	private List<Transform> trailTargets = new List<Transform>();

	/// <summary>
	/// When this is non-null, the object is in reverse mode. Only DoStartReverseEffect sets it.
	/// </summary>
	private List<Vector3> reversePoints;
	private Vector3 reverseCenter;

	/// <summary>
	/// Counts down from _trailTime. Progress is 1 - timer / _trailTime.
	/// </summary>
	private float timer;

	void IUpdatable.UpdateObject()
	{
		if (reversePoints != null) {
			UpdateReverse();
		} else {
			UpdateForward();
		}

		// Reverse mode never fills effects, so it stops on the first frame the timer runs out.
		// Forward mode waits until every hint effect reference is no longer valid.
		if (timer <= 0 && !AreEffectsActive()) {
			// Trails are left to the pool, which fades and recycles them once they stop moving.
			trails.Clear();
			Stop();
		}
	}

	public class ReverseEffectTag { public void Stop() { } }

	public static HintEffectOwner StartEffect(Vector3 startPos, List<Transform> targets, HintEffectOwner prefab) 
	{
		HintEffectOwner owner = (HintEffectOwner) Instantiate(prefab, startPos, Quaternion.identity);
		owner.DoStartEffect(startPos, targets);
		return owner;
	}

	public static HintEffectOwner StartReverseEffect(Vector3 targetPos, List<Vector3> targets, HintEffectOwner prefab)
	{
		HintEffectOwner owner = (HintEffectOwner)Instantiate(prefab, targetPos, Quaternion.identity);
		owner.DoStartReverseEffect(targetPos, targets);
		return owner;
	}

	private void DoStartReverseEffect(Vector3 targetPos, List<Vector3> startPoints)
	{
		startPos = targetPos;
		// The points are copied, so the caller can reuse its list.
		reversePoints = new List<Vector3>(startPoints);

		timer = _trailTime;

		Vector3 accum = Vector3.zero;
		for (int i = 0; i < startPoints.Count; ++i) {
			Vector3 p = startPoints[i];
			accum += p;
			if (_hintTrail != null) {
				// The rotation faces from the fixed point toward the destination. Each placement
				// shifts the trail by half its length along that rotation's right axis.
				Quaternion trailRot = Quaternion.LookRotation(startPos - p, Vector3.up);
				Vector3 trailStart = p + trailRot * Vector3.right * _hintTrail.Length * 0.5f;
				trails.Add(TrailPool.Instance.GetTrail(_hintTrail, trailStart, trailRot));
			} else {
				trails.Add(null);
			}
			if (_trailEffect != null) {
				// This transform is parented to the owner, so it is destroyed with the owner in
				// Stop.
				Transform t = new GameObject("target").transform;
				t.parent = transform;
				t.position = p + _trailOffset;

				BaseEffect.EffectData d = new BaseEffect.EffectData();
				d.target = t;
				trailEffects.Add(EffectFactory.Instance.CreateEffect(_trailEffect, d));
				trailTargets.Add(t);
			} else {
				trailEffects.Add(null);
			}
		}

		// The centre is the mean of the points. For example, (0,0,0) and (2,0,4) give (1,0,2).
		reverseCenter = accum / startPoints.Count;
	}

	private void DoStartEffect(Vector3 startPos, List<Transform> targets)
	{
		this.targets = targets;
		this.startPos = startPos;

		timer = _trailTime;
		for (int i = 0; i < targets.Count; i++) {
			if (_hintTrail != null) {
				Quaternion trailRot = Quaternion.LookRotation(targets[i].transform.position - startPos, Vector3.up);
				trails.Add(TrailPool.Instance.GetTrail(_hintTrail, startPos + trailRot * Vector3.right * _hintTrail.Length * 0.5f, trailRot));
			} else {
				trails.Add(null);
			}

			// create the trailing effect
			if (_trailEffect != null) {
				Transform t = new GameObject("target").transform;
				t.parent = transform;
				t.position = startPos + _trailOffset;

				BaseEffect.EffectData d = new BaseEffect.EffectData();
				d.target = t;
				trailEffects.Add(EffectFactory.Instance.CreateEffect(_trailEffect, d));
				trailTargets.Add(t);
			} else {
				trailEffects.Add(null);
			}
		}
	}

	/// <summary>
	/// Deactivates any trails still listed, stops every valid hint and trail effect, and then
	/// destroys the owner with its child target transforms.
	/// </summary>
	public void Stop()
	{
		for (int i = 0; i < trails.Count; i++) {
			if (trails [i] != null) {
				trails [i].Deactivate ();
			}
		}
		for (int i = 0; i < effects.Count; ++i) {
			if (effects [i].IsValid)
				effects [i].Object.Stop ();
		}
		for (int i = 0; i < trailEffects.Count; ++i) {
			if (trailEffects [i] != null && trailEffects [i].IsValid) {
				trailEffects [i].Object.Stop ();
			}
		}

		Destroy(gameObject);
	}

	private void CreateEffect(Transform target)
	{
		// Targets that are missing or inactive get no hint effect.
		if (target != null && target.gameObject.activeInHierarchy) {
			BaseEffect.EffectData d = new BaseEffect.EffectData();
			d.target = target;
			effects.Add(EffectFactory.Instance.CreateEffect(_hintEffect, d));
		}
	}

	private void UpdateTrails(float t) {
		for (int i = 0; i < trails.Count; ++i) {
			// A null target leaves its trail and trail effect untouched for the rest of the run.
			if (targets [i] == null) {
				continue;
			}
			
			Vector3 p = targets[i].transform.position;
			// The point is interpolated toward the target's current position, so a moving target
			// is tracked. For example, t = 0.5 is halfway there.
			Vector3 v = Vector3.Lerp(startPos, p, t);
			if (trails[i] != null) {
				// A target that went inactive has its trail released and its slot nulled, so later
				// frames skip it.
				if (!targets [i].gameObject.activeInHierarchy) {
					trails [i].Deactivate ();
					trails [i] = null;
				} else {
					Quaternion trailRot = Quaternion.LookRotation(p - startPos, Vector3.up);
					trails [i].SetTransform (v + _trailOffset + trailRot * Vector3.right * _hintTrail.Length * 0.5f, trailRot);
				}
			}
			if (trailEffects [i] != null && trailEffects [i].IsValid) {
				BaseEffect be = trailEffects [i].Object;
				if (!targets [i].gameObject.activeInHierarchy) {
					be.Stop ();
					trailEffects [i] = null;
				} else {
					trailTargets [i].position = v + _trailOffset;
				}
			}
		}

	}

	/// <summary>
	/// With several points, t from 0 to 0.5 gathers the points at reverseCenter and t from 0.5 to 1
	/// launches them to startPos. For example, t = 0.25 gives prt = 0.5, and t = 0.75 gives prt =
	/// 1.5 and lt = 0.5. A single point skips gathering, because its centre is itself.
	/// </summary>
	private void UpdateReverseTrails(float t, float prevT)
	{
		// we'll have a prepare phase of 0.5 and a launch phase of 0.5.

		float prt, lt;
		if (reversePoints.Count == 1) {
			prt = 1;
			lt = t;
		} else {
			float prepTime = 0.5f;

			prt = t / prepTime;
			lt = (t - prepTime) / (1 - prepTime);

			// On the frame that crosses the midpoint, lt is forced to 0 so the launch starts from
			// the centre. For example, prevT = 0.45 and t = 0.6 would otherwise give lt = 0.2.
			if (t > prepTime && prevT < prepTime) {
				lt = 0;
			}
		}

		for (int i = 0; i < trails.Count; ++i) {
			Vector3 rp = reversePoints[i];
			Vector3 p;
			if (prt < 1) {
				p = Vector3.Lerp(rp, reverseCenter, prt);
			} else {
				p = Vector3.Lerp(reverseCenter, startPos, lt);
			}

			if (trails[i] != null) {
				// The orientation comes from the original point, not the current position, so each
				// trail keeps one heading through both phases.
				Quaternion trailRot = Quaternion.LookRotation(startPos - rp, Vector3.up);
				trails [i].SetTransform (p + _trailOffset + trailRot * Vector3.right * _hintTrail.Length * 0.5f, trailRot);
			}
			if (trailEffects [i] != null && trailEffects [i].IsValid) {
				trailTargets [i].position = p + _trailOffset;
			}
		}
	}

	private bool AreEffectsActive()
	{
		for (int i = 0; i < effects.Count; ++i) {
			if (effects [i].IsValid)
				return true;
		}
		return false;
	}

	private void UpdateForward()
	{
		// update trails
		if(timer > 0)
		{
			timer -= Time.deltaTime;
			// For example, with _trailTime = 0.5 and timer = 0.2, t = 0.6.
			float t = Mathf.Clamp01(1 - timer / _trailTime);

			UpdateTrails(t);
			
			// update effects, once event is triggered
			if(timer <= 0)
			{
				// Clearing the list stops UpdateTrails and Stop from touching the trails after
				// they arrive.
				trails.Clear();
				for(int k=0; k<targets.Count; k++)
				{
					CreateEffect(targets[k]);
				}
			}
		}
	}

	private void UpdateReverse()
	{
		if (timer > 0) {
			// Progress is taken before the decrement, so UpdateReverseTrails can detect the frame
			// that crosses the midpoint.
			float prevt = Mathf.Clamp01 (1 - timer / _trailTime);
			timer -= Time.deltaTime;
			float t = Mathf.Clamp01(1 - timer / _trailTime);

			UpdateReverseTrails (t, prevt);
		}
	}
}
