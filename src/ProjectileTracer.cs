/*
 * Moves a projectile in steps of velocity times frame time. Each step is either swept as a ray or
 * sphere with hits reported to the owner, or, with _collide, left to a collision detector. A
 * static list of active tracers lets each sweep also test other projectiles. Hits are sorted by
 * distance, and the owner's collider is skipped until it stops being hit. A hit the owner accepts
 * ends the move.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Projectile tracer
/// </summary>

[AddComponentMenu("Ittle 2/Projectiles/Movers/Tracer")]
public class ProjectileTracer : ProjectileMover, IBaseUpdateable, ILateUpdatable
{
	#region Fields

	[SerializeField] private bool _collide;
	[SerializeField] private bool _hitProjectiles = true;
	[SerializeField] private LayerMask _addCollisionMask;

	[SerializeField] private float _traceRadius;
	[SerializeField] private float _projTraceRadius;

	private Vector3 vel;
	private Vector3 lastPos;
	private Vector3 nextPos;

	int traceLayer;

	RigidBodyController controller;
	CollisionDetector collisionDetector;

	bool ignoreOwner = true;
	/// <summary>
	/// Set when DoMove completes a step and cleared in LateUpdate, so other tracers sweep this one
	/// over its actual step instead of predicting it.
	/// </summary>
	bool didMove;
	/// <summary>
	/// Set by DoUpdateData so HandleHits stops when a hit handler changed the data partway through
	/// the list.
	/// </summary>
	bool dataUpdated;

	#endregion

	#region Static fields

	private static List<ProjectileTracer> activeTracers = new List<ProjectileTracer>();
	/// <summary>
	/// Sorts trace hits by ascending fraction t; Mathf.Sign(0) is 1, so ties are not compared as
	/// equal.
	/// </summary>
	private static System.Comparison<BC_TraceHit> cr = delegate(BC_TraceHit a, BC_TraceHit b)
		{
			return (int)Mathf.Sign(a.t - b.t);
		};

	#endregion

	#region Types

	public delegate bool HandleHitsFunc(List<AttackUtility.HitInput> hits);

	#endregion

	#region Functions

	void ILateUpdatable.LateUpdateObject()
	{
		didMove = false;
	}

	void Awake()
	{
		controller = GetComponent<RigidBodyController>();

		if (_collide)
		{
			collisionDetector = CollisionDetector.GetOrAdd(gameObject, true);
			collisionDetector.TrackCollisions = true;
			collisionDetector.OnCollided += OnCollision;
		}
	}

	void OnDestroy()
	{
		if (collisionDetector != null)
		{
			collisionDetector.OnCollided -= OnCollision;
		}

		activeTracers.Remove(this);
	}

	void OnCollision(CollisionDetector.CollisionData col)
	{
		AttackUtility.HitInput input = new AttackUtility.HitInput(col);

		if (owner.PushHitEvent(input))
		{
			owner.Deactivate();
		}
	}

	protected override void DoActivate(Projectile.ProjectileData data, float speed)
	{
		lastPos = transform.position;
		traceLayer = data.traceLayer | _addCollisionMask.value;

		vel = GetStartVel(data.dir * speed, data);

		ignoreOwner = true;
		activeTracers.Add(this);
	}

	protected override void DoUpdateData(Projectile.ProjectileData data, float speed)
	{
		dataUpdated = true;
		// Updated data restarts tracing from the current position and stops ignoring the owner, so
		// the projectile can then hit the object that fired it.
		ignoreOwner = false;

		lastPos = transform.position;
		traceLayer = data.traceLayer | _addCollisionMask.value;
		vel = data.dir * speed;

		nextPos = lastPos + vel * Time.deltaTime;

		// While touching something in collide mode, the new velocity is applied at once by moving
		// one frame step.
		if (collisionDetector != null && collisionDetector.IsColliding)
		{
			if (controller != null)
			{
				controller.MovePosition(transform.position + vel * Time.deltaTime);
				controller.SetVelocity(vel);
			}
			else
			{
				transform.position += vel * Time.deltaTime;
			}
		}
	}

	protected override void DoDeactivate()
	{
		activeTracers.Remove(this);
	}

	bool HandleHits(List<AttackUtility.HitInput> hits)
	{
		// Hits are sent in order until one is accepted; once a handler updates the data, the
		// remaining hits are dropped because they were traced along the old path.
		dataUpdated = false;

		for (int i = 0; i < hits.Count; ++i)
		{
			if (dataUpdated) break;

			// Don't send an event to ourselves
			if ((hits[i].gameObject != gameObject) && owner.PushHitEvent(hits[i]))
				return true;
		}

		return false;
	}

	static GameObject GetOwner(Component comp)
	{
		return (comp != null) ? comp.gameObject : null;
	}

	float ProjTraceRadius
	{
		get { return (_projTraceRadius > 0) ? _projTraceRadius : _traceRadius; }
	}

	static List<AttackUtility.HitInput> CollideWithProjectiles(ProjectileTracer a)
	{
		List<AttackUtility.HitInput> hits = null;

		Vector3 aPos = a.transform.position;
		Vector3 aNextPos = aPos + a.vel * Time.deltaTime;

		int mask = a.traceLayer;
		float radius = a.ProjTraceRadius;

		for (int i = activeTracers.Count - 1; i >= 0; --i)
		{
			ProjectileTracer t = activeTracers[i];

			if (t == a) continue;
			if ((mask & (1 << t.gameObject.layer)) == 0) continue;

			Vector3 tPos;
			Vector3 tNextPos;

			// A tracer that already moved this frame is swept from lastPos to its position; the
			// others are predicted one frame ahead.
			if (t.didMove)
			{
				tPos = t.lastPos;
				tNextPos = t.transform.position;
			}
			else
			{
				tPos = t.transform.position;
				tNextPos = tPos + t.vel * Time.deltaTime;
			}

			Vector3 contactA, contactB;

			if (PhysicsUtility.SphereSweep(aPos, aNextPos, tPos, tNextPos, radius, t.ProjTraceRadius, out contactA, out contactB))
			{
				if (hits == null)
					hits = new List<AttackUtility.HitInput>();

				hits.Add(new AttackUtility.HitInput(contactA, contactB, t.gameObject));
			}
		}

		return hits;
	}

	/// <summary>
	/// Appends each entry of b whose game object is not already in a, so something found by both
	/// the trace and the projectile sweep is reported once; if a is null, a new list holds b's
	/// entries.
	/// </summary>
	static List<AttackUtility.HitInput> CombineLists(List<AttackUtility.HitInput> a, List<AttackUtility.HitInput> b)
	{
		if (b != null)
		{
			if (a == null)
				a = new List<AttackUtility.HitInput>();

			for (int i = 0; i < b.Count; ++i)
			{
				GameObject go = b[i].gameObject;
				bool cont = false;

				for (int j = 0; j < a.Count; ++j)
				{
					if (a[j].gameObject == go)
					{
						cont = true;
						break;
					}
				}

				if (!cont)
					a.Add(b[i]);
			}
		}

		return a;
	}

	List<BC_TraceHit> SortHitsRemoveOwner(List<BC_TraceHit> hits)
	{
		if (ignoreOwner)
		{
			bool anyRem = false;
			GameObject compOwner = GetOwner(owner.CurrentData.owner);

			for (int i = hits.Count - 1; i >= 0; --i)
			{
				GameObject other = hits[i].collider.gameObject;

				if (other == compOwner)
				{
					anyRem = true;
					hits.RemoveAt(i);
				}
			}

			// Once a step has no owner hit, owner ignoring is off until the data is reactivated.
			if (!anyRem)
				ignoreOwner = false;
		}

		hits.Sort(cr);

		return hits;
	}

	protected override bool DoMove()
	{
		lastPos = transform.position;
		nextPos = lastPos + vel * Time.deltaTime;

		if (!_collide)
		{
			Vector3 start = lastPos;
			Vector3 end = start + vel * Time.deltaTime;

			List<AttackUtility.HitInput> hits = null;
			List<BC_TraceHit> col;

			if (_traceRadius <= 0)
				col = PhysicsUtility.RaycastAll(start, end, traceLayer, true);
			else
				col = PhysicsUtility.SphereCastAll(start, end, _traceRadius, traceLayer, true);

			if (col.Count > 0)
			{
				SortHitsRemoveOwner(col);

				if (col.Count > 0)
					transform.position = nextPos = Vector3.Lerp(start, end, col[0].t);

				hits = AttackUtility.ConvertInput(col);
			}

			if (hits != null)
			{
				for (int i = hits.Count - 1; i >= 0; --i)
				{
					AttackUtility.HitInput input = hits[i];
					input.normal = -input.normal;
					hits[i] = input;
				}
			}

			if (_hitProjectiles)
			{
				hits = CombineLists(hits, CollideWithProjectiles(this));
			}

			// Hit something
			if (hits != null && HandleHits(hits))
				return false;
		}

		if (controller != null)
			controller.SetVelocity(vel);
		else
			transform.position = nextPos;

		didMove = true;

		return true;
	}

	protected override Vector3 GetVelocity()
	{
		return vel;
	}

	protected override void SetVelocity(Vector3 vel)
	{
		this.vel = vel;

		if (controller != null)
			controller.SetVelocity(vel);
	}

	#endregion
}
