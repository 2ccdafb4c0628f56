/*
 * Wraps the BC_Tracing singleton in overlap, check, cast, cone and floor queries, and adds
 * analytic sweep tests for moving spheres and segments. List queries pass a collector whose
 * HandleHit adds every hit and returns false so the scan goes on. Each call first gives the
 * collector a new list, which the caller then keeps. The collectors and the box and sphere shapes
 * are single static instances reused by every call, so each call's setup overwrites the previous
 * one and the shape is updated before it is passed on.
 */
using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Physics utility.
/// </summary>
public static class PhysicsUtility
{
	private static ListGetFunc savedListGetFunc = new ListGetFunc();
	private static ListTraceFunc savedListTraceFunc = new ListTraceFunc();

	private static BC_AABB savedBox = new BC_AABB(Vector3.zero, Vector3.one);
	private static BC_Sphere savedSphere = new BC_Sphere(Vector3.zero, 1);

	private static ConeTraceFunc savedConeTrace = new ConeTraceFunc();
	private static ConeBulgeTraceFunc savedBulgeTrace = new ConeBulgeTraceFunc();

	/// <summary>
	/// Solves a t² + b t + c = 0 with q = -0.5 (b + sign(b) √s), giving the roots q / a and c / q
	/// without cancellation. For a = 1, b = -3, c = 2: s = 1, q = 2, x0 = 2 and x1 = 1. The roots
	/// are not ordered, and both are 0 when s is negative.
	/// </summary>
	public static bool QuadraticFormula(float a, float b, float c, out float x0, out float x1)
	{
		float s = b * b - 4 * a * c;
		if (s < 0)
		{
			x0 = x1 = 0;
			return false;
		}
		else
		{
			// A near-zero a is solved as the linear equation b t + c = 0 for x0.
			if (Mathf.Abs(a) < 0.00001f)
			{
				x0 = -c / b;
				x1 = 1024;
			}
			else
			{
				float q = -0.5f * (b + Mathf.Sign(b) * Mathf.Sqrt(s));
				x0 = q / a;
				// When q is near zero, c / q is not used and both roots are x0.
				x1 = Mathf.Abs(q) < 0.00001f ? x0 : c / q;
			}
			return true;
		}
	}

	/// <summary>
	/// Works with B's position relative to A, d(t) = AB0 + VV t for t in [0, 1]. Contact means |d|²
	/// = (ar + br)², which gives vv t² + ab t + rr = 0. P is A's centre at first contact and N
	/// points from B's centre toward it.
	/// </summary>
	public static bool SphereSweep(Vector3 A0, Vector3 A1,
		Vector3 B0, Vector3 B1,
		float ar, float br,
		out Vector3 P, out Vector3 N)
	{
		Vector3 AB0 = B0 - A0;
		float R2 = (ar + br) * (ar + br);
		Vector3 VV = (B1 - B0) - (A1 - A0);
		float vv = VV.sqrMagnitude;
		float ab = 2 * Vector3.Dot(AB0, VV);
		float rr = AB0.sqrMagnitude - R2;
		// Spheres that already overlap at the start report contact at t = 0, with the normal from
		// B0 toward A0.
		if (rr <= 0)
		{
			P = A0;
			N = -AB0.normalized;
			return true;
		}
		else
		{
			float x0, x1;
			if (QuadraticFormula(vv, ab, rr, out x0, out x1))
			{
				if (x0 > x1) { float tmp = x0; x0 = x1; x1 = tmp; }
				// Sorted roots bound the time the spheres overlap. That span must meet [0, 1], and
				// the first non-negative root is the entry time.
				if (x1 < 0 || x0 > 1)
				{
					P = Vector3.zero;
					N = Vector3.zero;
					return false;
				}

				float y = x0;
				if (y < 0) y = x1;
				if (y > 1)
				{
					P = N = Vector3.zero;
					return false;
				}

				// Example: A fixed at the origin, B moving from (4, 0, 0) to the origin, both
				// radius 1. The roots are 0.5 and 1.5, so y = 0.5, BP = (2, 0, 0), P = 0 and N =
				// (-1, 0, 0).
				P = A0 + (A1 - A0) * y;
				var BP = B0 + (B1 - B0) * y;
				var NN = P - BP;
				N = NN.normalized;
				return true;
			}
			else
			{
				P = Vector3.zero;
				N = Vector3.zero;
				return false;
			}
		}
	}

	/// <summary>
	/// Uses SphereSweep's quadratic for a point moving from P0 to P1 against a fixed sphere, with
	/// VV being the sphere's motion relative to the point. P is the entry point on the segment and
	/// N the outward sphere normal there; a start inside the sphere returns P0.
	/// </summary>
	public static bool LineSphereIntersect(Vector3 P0, Vector3 P1, Vector3 S, float r,
		out Vector3 P, out Vector3 N)
	{
		Vector3 AB0 = S - P0;
		float R2 = r * r;
		Vector3 VV = -(P1 - P0);
		float vv = VV.sqrMagnitude;
		float ab = 2 * Vector3.Dot(AB0, VV);
		float rr = AB0.sqrMagnitude - R2;
		if (rr <= 0)
		{
			P = P0;
			N = -AB0.normalized;
			return true;
		}
		else
		{
			float x0, x1;
			if (QuadraticFormula(vv, ab, rr, out x0, out x1))
			{
				if (x0 > x1) { float tmp = x0; x0 = x1; x1 = tmp; }
				if (x1 < 0 || x0 > 1)
				{
					P = Vector3.zero;
					N = Vector3.zero;
					return false;
				}

				float y = x0;
				if (y < 0) y = x1;
				if (y > 1)
				{
					P = N = Vector3.zero;
					return false;
				}

				P = P0 + (P1 - P0) * y;
				var SP = P - S;
				N = SP.normalized;
				return true;
			}
			else
			{
				P = Vector3.zero;
				N = Vector3.zero;
				return false;
			}
		}
	}

	public static List<BC_Collider> OverlapBox(Vector3 P, Vector3 S, int layerMask = -1, bool withTriggers = false)
	{
		// S is taken as a full size and halved before it updates the shared box.
		S *= 0.5f;
		savedBox.Update(P, S);

		savedListGetFunc.Setup(new List<BC_Collider>());
		BC_Tracing.Instance.OverlapConvexAll(savedBox, P, savedListGetFunc, layerMask, withTriggers);
		return savedListGetFunc.result;
	}
	public static List<BC_Collider> OverlapSphere(Vector3 P, float radius, int layerMask = -1, bool withTriggers = false)
	{
		savedListGetFunc.Setup(new List<BC_Collider>());
		BC_Tracing.Instance.OverlapSphereAll(P, radius, savedListGetFunc, layerMask, withTriggers);
		return savedListGetFunc.result;
	}

	public static bool CheckSphere(Vector3 P, float radius, int layerMask = -1, bool withTriggers = false)
	{
		BC_OverlapHit over;
		return BC_Tracing.Instance.OverlapSphere(P, radius, out over, layerMask, withTriggers);
	}
	public static bool CheckBox(Vector3 P, Vector3 S, int layerMask = -1, bool withTriggers = false)
	{
		S *= 0.5f;
		savedBox.Update(P, S);

		BC_OverlapHit over;
		return BC_Tracing.Instance.OverlapConvex(savedBox, P, out over, layerMask, withTriggers);
	}

	public static bool BoxCastAny(Vector3 from, Vector3 to, Vector3 S, int layerMask = -1, bool withTriggers = false)
	{
		S *= 0.5f;
		savedBox.Update(from, S);

		BC_TraceHit hit;
		return BC_Tracing.Instance.ConvexCast(savedBox, from, to, out hit, layerMask, withTriggers);
	}

	public static List<BC_TraceHit> RaycastAll(Vector3 from, Vector3 to, int layerMask = -1, bool withTriggers = false)
	{
		savedListTraceFunc.Setup(new List<BC_TraceHit>());
		BC_Tracing.Instance.RayCastAll(from, to, savedListTraceFunc, layerMask, withTriggers);
		return savedListTraceFunc.result;
	}
	public static List<BC_TraceHit> SphereCastAll(Vector3 from, Vector3 to, float radius, int layerMask = -1, bool withTriggers = false)
	{
		savedListTraceFunc.Setup(new List<BC_TraceHit>());
		BC_Tracing.Instance.SphereCastAll(from, to, radius, savedListTraceFunc, layerMask, withTriggers);
		return savedListTraceFunc.result;
	}
	public static bool SphereCastAny(Vector3 from, Vector3 to, float radius, int layerMask = -1, bool withTriggers = false)
	{
		savedSphere.Update(from, radius);
		BC_TraceHit hit;
		return BC_Tracing.Instance.ConvexCast(savedSphere, from, to, out hit, layerMask, withTriggers);
	}

	private static Vector3 GetColliderCenter(Collider c)
	{
		return c.bounds.center;
	}

	public static List<BC_TraceHit> ConeTraceAll(Vector3 P, Vector3 D,
		float radius, float angle, int layerMask = -1, bool withTriggers = true)
	{
		// angle is compared with the dot product of a unit vector and D, so it acts as the cosine
		// of the cone's half-angle when D is unit length. The sphere overlap only gathers
		// candidates within radius.
		savedConeTrace.Setup(P, D, angle, radius);
		BC_Tracing.Instance.OverlapSphereAll(P, radius, savedConeTrace, layerMask, withTriggers);
		return savedConeTrace.hits;
	}
	public static List<BC_TraceHit> ConeBulgeTraceAll(Vector3 P, Vector3 D,
		float radius, float angle, float length, int layerMask = -1, bool withTriggers = true)
	{
		savedBulgeTrace.Setup(P, D, angle, radius, length);
		// The candidate sphere uses radius + length, the farthest the bulge can reach along the
		// axis.
		BC_Tracing.Instance.OverlapSphereAll(P, radius + length, savedBulgeTrace, layerMask, withTriggers);
		return savedBulgeTrace.result;
	}

	public static bool GetFloorPoint(Vector3 P, float traceOffset, float depth, int layer, out Vector3 point)
	{
		// The ray starts traceOffset above P and ends at P.y + traceOffset - depth. Without a hit,
		// point falls back to P.
		var P0 = P;
		P0.y += traceOffset;
		var P1 = P0;
		P1.y -= depth;
		BC_TraceHit hit;
		if (BC_Tracing.Instance.RayCast(P0, P1, out hit, layer, false))
		{
			point = hit.point;
			return true;
		}
		else
		{
			point = P;
			return false;
		}
	}

	public static BC_Collider GetCollider(GameObject obj)
	{
		// A ColliderReference found instead is converted with SolidifyReference, and the reference
		// component is then destroyed. The result is null if neither component exists.
		var collider = obj.GetComponent<BC_Collider>();
		if (collider == null)
		{
			var reference = obj.GetComponent<ColliderReference>();
			if (reference != null)
			{
				collider = reference.SolidifyReference(obj);
				Object.Destroy(reference);
			}
		}
		return collider;
	}
	public static BC_Collider RegisterColliderEvents(GameObject obj, IBC_CollisionEventListener listener)
	{
		var collider = GetCollider(obj);
		if (collider != null) collider.RegisterEventListener(listener);
		return collider;
	}
	public static void UnregisterColliderEvents(BC_Collider collider, IBC_CollisionEventListener listener)
	{
		if (collider != null) collider.UnregisterEventListener(listener);
	}

	public static BC_Collider GetChildCollider(GameObject obj, bool getTriggers = false)
	{
		var colliders = obj.GetComponentsInChildren<BC_Collider>();
		// Scans from the last collider found back to the first and returns the first one allowed,
		// skipping triggers unless getTriggers is set.
		for (int i = colliders.Length - 1; i >= 0; i--)
		{
			if (!getTriggers && colliders[i].IsTrigger) continue;
			return colliders[i];
		}
		return null;
	}

	private class ListGetFunc : IBC_OverlapFunc
	{
		public List<BC_Collider> result;

		public ListGetFunc() { }

		public void Setup(List<BC_Collider> result)
		{
			this.result = result;
		}

		public bool HandleHit(BC_OverlapHit hit)
		{
			result.Add(hit.collider);
			return false;	// don't abort further checks
		}
	}
	private class ListTraceFunc : IBC_TraceFunc
	{
		public List<BC_TraceHit> result;

		public ListTraceFunc() {}

		public void Setup(List<BC_TraceHit> result)
		{
			this.result = result;
		}

		public bool HandleHit(BC_TraceHit hit)
		{
			result.Add(hit);
			return false;   // don't abort further checks
		}
	}

	private class ConeTraceFunc : IBC_OverlapFunc
	{
		private static BC_Point rayShape = new BC_Point(Vector3.zero);

		public List<BC_TraceHit> hits;
		private Vector3 P;
		private Vector3 D;
		private float angle;
		private float dist;

		public ConeTraceFunc() { }

		public void Setup(Vector3 P, Vector3 D, float angle, float dist)
		{
			this.hits = new List<BC_TraceHit>();
			this.P = P;
			this.D = D;
			this.angle = angle;
			this.dist = dist;
		}

		public bool HandleHit(BC_OverlapHit hit)
		{
			// A collider whose closest point to P lies inside the cone is recorded at that point,
			// with zero distance and a normal facing back toward P.
			var NP = hit.collider.Shape.GetClosestPoint(P);
			var PN = (NP - P).normalized;
			if (Vector3.Dot(PN, D) > angle)
			{
				hits.Add(new BC_TraceHit(NP, -PN, 0, hit.collider));
			}
			else if (angle > 0.7f)
			{
				// For angle above 0.7, a collider whose closest point is outside the cone can
				// still be hit along the axis. A point shape at P is swept against it over dist
				// with direction argument -D, and the hit is placed at P + D * t.
				rayShape.P = P;
				var shape = hit.collider.Shape;
				BC_Sweeps.SweepHit sweep;
				if (BC_Sweeps.GenericSATSweep(rayShape, shape, -D, dist, out sweep))
				{
					hits.Add(new BC_TraceHit(P + D * sweep.t, -sweep.N, 0, hit.collider));
				}
			}

			return false;   // don't abort further checks
		}
	}

	private class ConeBulgeTraceFunc : IBC_OverlapFunc
	{
		private static BC_Point rayShape = new BC_Point(Vector3.zero);

		public List<BC_TraceHit> result;
		private Vector3 P;
		private Vector3 D;
		private float angle;
		private float radius;
		private float length;
		
		public ConeBulgeTraceFunc() { }

		public void Setup(Vector3 P, Vector3 D, float angle, float radius, float length)
		{
			this.result = new List<BC_TraceHit>();
			this.P = P;
			this.D = D;
			this.angle = angle;
			this.radius = radius;
			this.length = length;
		}

		public bool HandleHit(BC_OverlapHit hit)
		{
			var NP = hit.collider.Shape.GetClosestPoint(P);
			var PN = NP - P;
			float dist = PN.magnitude;
			// The 1e-08 term keeps the division finite when P lies on the shape, where ND becomes
			// zero.
			var ND = PN / (dist + 1e-08f);
			float dot = Vector3.Dot(D, ND);
			if (dot <= angle && angle > 0.7f)
			{
				rayShape.P = P;
				var shape = hit.collider.Shape;
				BC_Sweeps.SweepHit sweep;
				if (BC_Sweeps.GenericSATSweep(rayShape, shape, -D, radius + length, out sweep))
				{
					// An axis hit counts as dead centre, which gives the full reach below.
					dot = 1;
				}
			}
			if (dot > angle)
			{
				// mod maps the cone edge to 0 and the axis to 1, is bent through acos and then
				// squared, and the reach is radius plus length scaled by it. With angle 0.5, dot
				// 0.75 gives mod 0.5, then 1/3, then 1/9, so the reach is radius + length / 9.
				float mod = (dot - angle) / (1 - angle);
				mod = 1 - 2 * Mathf.Acos(Mathf.Min(1, mod)) / Mathf.PI;
				mod *= mod;
				if ((dist) < radius + length * mod)
				{
					result.Add(new BC_TraceHit(NP, -ND, 0, hit.collider));
				}
			}

			return false;   // don't abort further checks
		}
	}
}
