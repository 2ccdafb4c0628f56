/*
 * Advances all dynamic bodies by one frame. UpdateWorld adds gravity to each body's Velocity and
 * turns it into a per-frame MoveDist, refreshes dynamic collider shapes and fetches the spatial
 * hash. CollideBody then sweeps each body against nearby statics, dynamic colliders and other
 * bodies, keeps one winning hit, resolves it and re-sweeps the remaining motion up to Iterations
 * more times. MoveDist, Velocity, HasCollision and IgnoreColl carry state between these steps, and
 * the collision and trigger records pushed during sweeping are dispatched by SendBodyEvents only
 * after every body has been processed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;
using BC_Utils;

public class BC_World : UpdateBehaviour, IUpdatable
{
	/// <summary>
	/// Runs one world step per tick with this frame's delta time. The saved list is recreated if it
	/// was cleared, since it is passed into every spatial-hash query.
	/// </summary>
	void IUpdatable.UpdateObject()
	{
		if (savedSpaceList == null)
			savedSpaceList = new List<BC_SpaceHash.HashData>();

		UpdateWorld(Holder,Time.deltaTime,Data,DebugHook,savedSpaceList);
	}

	/// <summary>
	/// Squared length below which a body's MoveDist counts as no movement in ResolveCollision's
	/// separating branch.
	/// </summary>
	const float SmallNum = 0.0000001f;

	/// <summary>
	/// When a hook is set, UpdateWorld writes the milliseconds spent fetching the hash and running
	/// collision into these each step.
	/// </summary>
	public interface IDebugHook
	{
		float HashTime { set; }
		float CollideTime { set; }
	}

	public IDebugHook DebugHook { get; set; }

	[SerializeField]
	BC_Data _data;

	/// <summary>
	/// Uses the serialized asset if assigned, otherwise caches BC_Data.Instance on first access.
	/// </summary>
	BC_Data Data
	{
		get
		{
			if( _data == null )
			{
				_data = BC_Data.Instance;
			}

			return _data;
		}
	}

	BC_ColliderHolder savedHolder;

	List<BC_SpaceHash.HashData> savedSpaceList = new List<BC_SpaceHash.HashData>();

	BC_ColliderHolder Holder
	{
		get
		{
			if ( savedHolder == null )
				savedHolder = BC_ColliderHolder.Instance;

			return savedHolder;
		}
	}

	/// <summary>
	/// One contact to resolve: body1 and collider1 are the swept body and its colliding collider;
	/// collider2 is the one hit and body2 its body, which may be null, and then only body1 is
	/// moved.
	/// </summary>
	struct Collision
	{
		public BC_Body body1;
		public BC_Body body2;
		public BC_Collider collider1;
		public BC_Collider collider2;
		public BC_Sweeps.SweepHit data;

		public Collision(BC_Body body1,BC_Collider col1,
			BC_Body body2,BC_Collider col2,
			BC_Sweeps.SweepHit data)
		{
			this.body1 = body1;
			this.body2 = body2;
			this.collider1 = col1;
			this.collider2 = col2;
			this.data = data;
		}
	}

	static Vector3 VelFromBody(BC_Body body)
	{
		if (body != null)
			return body.Velocity;
		else
			return Vector3.zero;
	}

	static Vector3 MoveDistFromBody(BC_Body body)
	{
		if (body != null)
			return body.MoveDist;
		else
			return Vector3.zero;
	}

	/// <summary>
	/// Sweeps s0 against each static in one hash cell, writing the winner into hit and closestCol.
	/// V0 is the static's motion relative to s0, so callers pass the negated move. A
	/// non-overlapping hit always replaces the current one; an overlapping hit replaces it only
	/// when its MTD is longer than any accepted earlier in this call.
	/// </summary>
	static bool CollideStatics(BC_Shape s0,
		Bounds c0bounds, Vector3 V0, int l0c,
		List<BC_ColliderHolder.StaticCol> statics, BC_Collider ignore,
		ref BC_Collider closestCol,
		ref BC_Sweeps.SweepHit hit)
	{
		bool ret = false;

		float MTDSqr = 0.0f;
		for (int i = statics.Count - 1; i >= 0; --i)
		{
			BC_ColliderHolder.StaticCol sc = statics[i];

			// Collision mask not set correctly, so skip collision check.
			if ((sc.layerMask & l0c) == 0)
				continue;

			if (sc.collider == ignore)
				continue;

			// For non-static objects, do simple AABB check first for
			// a large speedup.
			if (!c0bounds.Intersects(sc.shape.Bounds))
				continue;

			// Do more specific collision test.
			BC_Sweeps.SweepHit tempData;

			// The current hit.t is handed in, so each test sees the time of the last accepted hit,
			// which starts at 1.
			if( BC_Sweeps.GenericSATSweep(s0,sc.shape,V0,hit.t,out tempData) )
			{
				float sqrMag = tempData.MTD.sqrMagnitude;

				if (!tempData.overlap || sqrMag > MTDSqr)
				{
					MTDSqr = sqrMag;
					hit = tempData;
					ret = true;
					closestCol = sc.collider;
				}
			}
		}

		return ret;
	}

	/// <summary>
	/// Same selection rule as CollideStatics, for dynamic colliders or another body's colliders;
	/// for a body, V0 is its move minus this body's.
	/// </summary>
	static bool CollideDynamics(BC_Collider c0, BC_Shape s0,
		Vector3 V0, int l0c, int l0,
		List<BC_Collider> dynCols, BC_Collider ignore,
		ref BC_Collider closestCol,
		ref BC_Sweeps.SweepHit hit)
	{
		bool ret = false;
		float MTDSqr = 0.0f;

		for (int i = dynCols.Count - 1; i >= 0; --i)
		{
			BC_Collider c1 = dynCols[i];

			if (c1 == ignore)
				continue;

			// The pair is skipped only if neither side collides with the other: c1's layer against
			// c0's collide mask, and c0's layer against c1's collide mask.
			int l1c = c1.LayerMask;
			int l1 = c1.CollidesLayer;

			// Check that collision mask is set correctly.
			if ((l1c & l0c) == 0 && (l0 & l1) == 0)
				continue;
			
			// Do a final check for specialized colliders.
			if (!c1.FinalCollisionCheck(c0))
				continue;

			BC_Shape shape1 = c1.Shape;

			// Do more specific collision detection.
			BC_Sweeps.SweepHit tempData;

			if( BC_Sweeps.GenericSATSweep(s0,shape1,V0,hit.t,out tempData) )
			{
				float sqrMag = tempData.MTD.sqrMagnitude;
				if (!tempData.overlap || sqrMag > MTDSqr)
				{
					MTDSqr = sqrMag;
					hit = tempData;
					ret = true;
					closestCol = c1;
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Queues a trigger record on b0 for each static trigger whose sweep hits s0. Triggers never
	/// change hit or the body's motion.
	/// </summary>
	static void CollideStaticTriggers(BC_Body b0,
		BC_Shape s0, BC_Collider c0,
		Bounds c0bounds, Vector3 V0, int l0c, int l0,
		List<BC_ColliderHolder.StaticCol> trigs,
		float t)
	{
		for (int i = trigs.Count - 1; i >= 0; --i)
		{
			BC_ColliderHolder.StaticCol triggerCol = trigs[i];

			// Check that collision mask is set correctly.
			if ((triggerCol.layerMask & l0c) == 0)
				continue;

			// For non-static objects, do simple AABB check first for
			// a large speedup.
			if (!c0bounds.Intersects(triggerCol.shape.Bounds))
				continue;

			// Skips a trigger b0 has already queued, so meeting it again through another cell or
			// collider pushes no second record.
			if (b0.HasNewTrigger(triggerCol.collider))
				continue;

			BC_Sweeps.SweepHit temp;

			if( BC_Sweeps.GenericSATSweep(s0,triggerCol.shape,V0,t,out temp) )
			{
				b0.PushNewTrigger(new BC_TriggerData(
					triggerCol.collider, c0
				));
			}
		}
	}

	/// <summary>
	/// Dynamic counterpart of CollideStaticTriggers. The nested checks skip a trigger only when
	/// both layer pairings fail.
	/// </summary>
	static void CollideDynTriggers(BC_Body b0,
		BC_Shape s0, BC_Collider c0,
		Bounds c0bounds, Vector3 V0, int l0c, int l0,
		List<BC_Collider> dynTrigs,
		float t)
	{
		for (int i = dynTrigs.Count - 1; i >= 0; --i)
		{
			BC_Collider triggerCol = dynTrigs[i];

			// Check that collision mask is set correctly.
			if ((triggerCol.LayerMask & l0c) == 0)
				if ((triggerCol.CollidesLayer & l0) == 0)
					continue;

			// For non-static objects, do simple AABB check first for
			// a large speedup.
			if (!c0bounds.Intersects(triggerCol.Bounds)) 
				continue;
			
			if (b0.HasNewTrigger(triggerCol))
				continue;

			BC_Sweeps.SweepHit temp;

			if( BC_Sweeps.GenericSATSweep(s0,triggerCol.Shape,V0,t,out temp) )
			{
				b0.PushNewTrigger(new BC_TriggerData(
					triggerCol, c0
				));
			}
		}
	}

	/// <summary>
	/// Trigger-only sweep for one of b0's trigger colliders, run after a free move. It queries the
	/// hash with the swept bounds and feeds each cell's static and dynamic triggers to the two
	/// trigger passes.
	/// </summary>
	static void CollideBodyTrigger(BC_Body b0,BC_Collider c0,
		Vector3 V0,BC_Sweeps.SweepHit hit,BC_SpaceHash space,List<BC_SpaceHash.HashData> savedSpaceList)
	{
		BC_Shape s0 = c0.Shape;

		int l0 = c0.LayerMask;
		int l0c = c0.CollidesLayer;

		Bounds c0bounds = s0.Bounds;
		// Grows the bounds to cover the whole move. For a unit box at the origin and V0=(4,0,0),
		// the centre becomes (2,0,0) and the size (5,1,1), spanning x from -0.5 to 4.5.
		c0bounds.center += V0*0.5f;
		c0bounds.size += BC_Utils.Math.AbsVec(V0);

		List<BC_SpaceHash.HashData> hashed = space.GetWeakData(c0bounds,savedSpaceList);

		for (int i = hashed.Count - 1; i >= 0; --i)
		{
			BC_SpaceHash.HashData h = hashed[i];

			List<BC_ColliderHolder.StaticCol> trigs = h.GetTriggersWeak();
			if (trigs != null)
			{
				CollideStaticTriggers(b0, s0, c0, c0bounds, -V0, l0c, l0, trigs, hit.t);
			}

			List<BC_Collider> dynTrigs = h.GetDynTriggersWeak();
			if (dynTrigs != null)
			{
				CollideDynTriggers(b0, s0, c0, c0bounds, -V0, l0c, l0, dynTrigs, hit.t);
			}
		}
	}

	/// <summary>
	/// Sweeps every collider of b0 through every hash cell its swept bounds touch, sharing one hit
	/// and closestCol so only the single winning contact is resolved. After resolving, it recurses
	/// with level-1 on the MoveDist that ResolveCollision left, giving up to level+1 passes. It
	/// returns true if the last pass still hit something and false once the body moved freely.
	/// </summary>
	static bool CollideBody(BC_Body b0,BC_SpaceHash space,int level,List<BC_SpaceHash.HashData> savedSpaceList)
	{
		List<BC_Collider> colliders = b0.GetColliders();

		BC_Sweeps.SweepHit hit = new BC_Sweeps.SweepHit();
		// t is a fraction of MoveDist: ResolveCollision advances the body by MoveDist*t, so 1
		// stands for the full frame's move.
		hit.t = 1.0f;

		BC_Collider closestCol = null;
		BC_Collider collCaused = null;

		Vector3 V0 = b0.MoveDist;

		for (int i = colliders.Count - 1; i >=0; --i)
		{
			BC_Collider c0 = colliders[i];

			BC_Shape s0 = c0.Shape;

			// Store original layer masks.
			int l0 = c0.LayerMask;
			int l0c = c0.CollidesLayer;

			Bounds c0bounds = s0.Bounds;
			c0bounds.center += V0*0.5f;
			c0bounds.size += BC_Utils.Math.AbsVec(V0);

			List<BC_SpaceHash.HashData> hashed = space.GetWeakData(c0bounds,savedSpaceList);

			for( int j = hashed.Count-1; j >= 0; --j )
			{
				BC_SpaceHash.HashData h = hashed[j];

				List<BC_ColliderHolder.StaticCol> stat = h.GetStaticsWeak();
				if (stat != null)
				{
					if( CollideStatics(s0,c0bounds,-V0,l0c,
							stat,b0.IgnoreColl,
							ref closestCol, ref hit) )
					{
						// Remembers which of b0's colliders produced the latest accepted hit, so
						// its mass and material are used when resolving.
						collCaused = c0;
					}
				}

				List<BC_Collider> dyn = h.GetDynColsWeak();
				if (dyn != null)
				{
					if (CollideDynamics(c0,s0,-V0,l0c,l0,dyn,
						b0.IgnoreColl, ref closestCol, ref hit) )
					{
						collCaused = c0;
					}
				}

				List<BC_Body> bodies = h.GetBodies();
				for (int k = bodies.Count - 1; k >= 0; --k)
				{
					BC_Body b1 = bodies[k];

					if (b1 == b0)
						continue;

					if (!c0bounds.Intersects(b1.MoveBounds))
						continue;

					Vector3 V1 = b1.MoveDist;

					List<BC_Collider> b1colliders = b1.GetColliders();
					// Another body's colliders are swept with V1 - V0, their motion as seen from
					// s0.
					if (CollideDynamics(c0, s0, V1 - V0, l0c, l0,b1colliders,
						b0.IgnoreColl, ref closestCol, ref hit))
					{
						collCaused = c0;
					}
				}

				List<BC_ColliderHolder.StaticCol> trigs = h.GetTriggersWeak();
				if (trigs != null)
				{
					CollideStaticTriggers(b0, s0, c0, c0bounds, -V0, l0c, l0, trigs, hit.t);
				}

				List<BC_Collider> dynTrigs = h.GetDynTriggersWeak();
				if (dynTrigs != null)
				{
					CollideDynTriggers(b0, s0, c0, c0bounds, -V0, l0c, l0, dynTrigs, hit.t);
				}
			}
		}

		// Solve any collisions.
		if (closestCol != null)
		{
			BC_Body b1 = closestCol.Body;

			b0.HasCollision = true;
			// The two records carry opposite normals and list the colliders in swapped order, the
			// other side's collider first.
			b0.PushNewCollision(new BC_CollisionData(-hit.N,closestCol,collCaused));

			if (b1 != null)
			{
				b1.HasCollision = true;
				b1.PushNewCollision(new BC_CollisionData(hit.N, collCaused, closestCol));
			}

			Collision solve = new Collision(b0, collCaused, b1, closestCol, hit);
			ResolveCollision(solve);

			// ResolveCollision has already set MoveDist to the redirected remainder and IgnoreColl
			// to the collider just hit, so the next pass continues the move without hitting that
			// collider again.
			if (level > 0)
			{
				return CollideBody(b0,space,level-1,savedSpaceList);
			}
			else
			{
				// Reset ignore collider, so we continue checking with it next frame.
				b0.IgnoreColl = null;
				if (b1 != null)
					b1.IgnoreColl = null;
				// No further pass runs here, so whatever MoveDist the resolver left is not applied
				// this step.
				return true;
			}
		}
		else
		{
			// No colliders whatsoever, so move accordingly.
			b0.transform.position += V0;
			b0.MoveDist = Vector3.zero;
			b0.IgnoreColl = null;
			b0.HasCollision = false;

			// Only this branch sweeps b0's own trigger colliders, and only those with
			// DynTriggerEvents. hit.t is still 1 because no hit was accepted.
			if (b0.SendDynTriggers)
			{
				colliders = b0.GetTriggers();
				for (int i = colliders.Count - 1; i >= 0; --i)
				{
					BC_Collider c0 = colliders[i];
					if( c0.DynTriggerEvents)
						CollideBodyTrigger(b0, c0, V0, hit, space, savedSpaceList);
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Each body's sweep and resolution finishes before the next body in the list is processed.
	/// </summary>
	static void CollideAndMove(List<BC_Body> bodies,BC_SpaceHash space,int level,List<BC_SpaceHash.HashData> spaceList)
	{
		for (int i = bodies.Count - 1; i >= 0; --i)
		{
			BC_Body b0 = bodies[i];
			CollideBody(b0,space,level,spaceList);
		}
	}

	/// <summary>
	/// One-dimensional elastic-collision result for the body of mass m0, with B its own velocity
	/// and A the other's. Equal masses give p1=1 and p2=0, so the velocities swap. With m0=1 and
	/// m1=3, p1=1.5 and p2=-0.5, so against a resting heavier body it rebounds at half speed.
	/// </summary>
	static Vector3 CombineVel(Vector3 A,Vector3 B,float m0,float m1)
	{
		float p1 = (2.0f * m1) / (m0 + m1);
		float p2 = (m0 - m1) / (m0 + m1);

		return A * p1 + B * p2;
	}

	/// <summary>
	/// Pushes the bodies apart along MTD in proportion to their inverse masses, body1 backwards and
	/// body2 forwards. With inverse masses 1 and 1 each moves half the MTD; with body2's at 0,
	/// body1 takes all of it.
	/// </summary>
	static bool ResolveOverlap(Collision d)
	{
		// Resolving the overlap.
		BC_Collider c0 = d.collider1;
		BC_Collider c1 = d.collider2;

		// Get inverse masses.
		float mag0 = c0.InvMass;
		float mag1 = c1.InvMass;

		// Check for total of 0 mass.
		float maxMag = 1.0f / (0.000001f + mag0 + mag1);

		// Resolution vectors.
		Vector3 res0 = d.data.MTD * (mag0 * maxMag);
		Vector3 res1 = d.data.MTD * (mag1 * maxMag);

		d.body1.transform.position += -res0;
		if (d.body2 != null)
		{
			d.body2.transform.position += res1;
		}

		return true;
	}

	/// <summary>
	/// Moves both bodies to the contact time and separates any overlap. If they are still
	/// approaching, it replaces each MoveDist and Velocity with a bounced, friction-scaled version.
	/// It always sets IgnoreColl to the other collider; in the separating case it returns whether
	/// either body still has movement, otherwise true.
	/// </summary>
	static bool ResolveCollision(Collision d)
	{
		bool hasMoved = false;

		BC_Collider c0 = d.collider1;
		BC_Collider c1 = d.collider2;

		// Material properties.
		BC_Material c0mat = c0.Material;
		BC_Material c1mat = c1.Material;

		// Combine material properties.
		float friction = 1.0f-Mathf.Max(c0mat.Friction,c1mat.Friction);

		// friction above is the share of tangential motion kept: values 0.2 and 0.5 keep 0.5. A
		// bodyless, static or infinite-mass partner uses the larger Bounce; two movable bodies use
		// the smaller DynBounce.
		float bounce;
		
		if( d.body2 == null || c1.StaticOrInfMass || c0.StaticOrInfMass )
			bounce = Mathf.Max(c0mat.Bounce,c1mat.Bounce);
		else 
			bounce = Mathf.Min(c0mat.DynBounce,c1mat.DynBounce);

		// Collision normal.
		Vector3 N = d.data.N.normalized;

		float t = d.data.t;
		float timeLeft = 1.0f - t;

		// V0 and V1 are full-frame moves. Moving by V*t puts the bodies at the contact, and
		// V*(1-t) is the remainder redirected below.
		Vector3 V0 = d.body1.MoveDist;
		Vector3 V1 = MoveDistFromBody( d.body2 );

		// Move both objects so they just touch.
		d.body1.transform.position += V0 * t;

		if (d.body2 != null)
			d.body2.transform.position += V1 * t;

		// Solve overlap
		if (d.data.overlap)
		{
			// Resolving the overlap.
			float mag0 = c0.InvMass;
			float mag1 = c1.InvMass;

			if (d.body2 != null)
			{
				// Clamp the overlap resolution, so there's no sudden burst of velocity when they resolve.
				Vector3 V = d.body2.Velocity;
				Vector3 V_ = d.body1.Velocity;
				// When both bodies move, MTD is lengthened to √2 times the relative per-frame
				// displacement if that is longer. For example, an MTD of 0.1 and a displacement of
				// 0.5 give a factor of about 7.07, making the MTD about 0.71.
				if (V.sqrMagnitude > 0.00001f && V_.sqrMagnitude > 0.00001f)
				{
					Vector3 velDiff = (V - V_) * Time.deltaTime;
					
					float sqrPotMag = velDiff.sqrMagnitude * 2.0f;
					float sqrMTDMag = d.data.MTD.sqrMagnitude;
					
					if (sqrPotMag > sqrMTDMag)
					{
						d.data.MTD *= Mathf.Sqrt(sqrPotMag / sqrMTDMag);
					}
				}
			}
			
			// Check for total of 0 mass.
			float maxMag = 1.0f / (0.000001f + mag0 + mag1);

			// Resolution vectors.
			Vector3 res0 = d.data.MTD * (mag0 * maxMag);
			Vector3 res1 = d.data.MTD * (mag1 * maxMag);

			d.body1.transform.position += -res0;
			if (d.body2 != null)
			{
				d.body2.transform.position += res1;
			}
		}

		// Solve collisions.
		// Get masses.
		float m0 = c0.Mass;
		float m1 = c1.Mass;

		// Early out if both objects not moving towards each other.
		if( Vector3.Dot(V0-V1,N) < 0 )
		{
			// Stop both objects from trying to collide
			d.body1.HasCollision = false;
			// The bodies already separate along N, so MoveDist and Velocity are kept; only the
			// flags change, and the pair is ignored on the next pass.
			d.body1.IgnoreColl = c1;
			if (d.body1.MoveDist.sqrMagnitude > SmallNum)
			{
				hasMoved = true;
			}

			if (d.body2 != null)
			{
				d.body2.HasCollision = false;
				d.body2.IgnoreColl = c0;
				if (d.body2.MoveDist.sqrMagnitude > SmallNum)
				{
					hasMoved = true;
				}
			}

			return hasMoved;
		}

		// Causing both objects to move again.
		Vector3 V0mod = V0*timeLeft;
		// Only motion after the contact time is redirected. Normal parts are exchanged elastically
		// and scaled by bounce, and tangential parts are scaled by friction.
		Vector3 V1mod = V1*timeLeft;

		// Finding out velocities.
		Vector3 V0N = Vector3.Dot(V0mod,N) * N; 
		Vector3 V0T = V0mod - V0N;

		Vector3 V1N = Vector3.Dot(V1mod,N) * N; 
		Vector3 V1T = V1mod - V1N;

		// Setting new move dist. from collision.
		d.body1.MoveDist =
			V0T * friction +
			CombineVel(V1N,V0N,m0,m1) * bounce;

		// body2 is tested as a Unity object, which counts as false when null or destroyed.
		if( d.body2 )
			d.body2.MoveDist =
					V1T * friction + 
					CombineVel(V0N,V1N,m1,m0) * bounce;

		// Finding our resultant velocities
		Vector3 V0F = VelFromBody( d.body1 );
		Vector3 V1F = VelFromBody( d.body2 );

		// Finding out velocities.
		Vector3 V0NF = Vector3.Dot(V0F,N) * N;
		Vector3 V0TF = V0F - V0NF;

		Vector3 V1NF = Vector3.Dot(V1F,N) * N;
		Vector3 V1TF = V1F - V1NF;

		d.body1.Velocity = 
			V0TF * friction +
			CombineVel(V1NF,V0NF,m0,m1) * bounce;

		Vector3 temp =
			V1TF * friction +
			CombineVel(V0NF,V1NF,m1,m0) * bounce;

		if(d.body2)
			d.body2.Velocity = temp;

		// Stop both objects from trying to collide.
		d.body1.HasCollision = false;
		d.body1.IgnoreColl = c1;

		if (d.body2 != null)
		{
			d.body2.HasCollision = false;
			d.body2.IgnoreColl = c0;
		}
		
		return true;
	}

	static bool ResolveCollisions(List<Collision> data)
	{
		for (int i = data.Count - 1; i >= 0; --i)
		{
			ResolveCollision(data[i]);
		}

		return true;
	}

	/// <summary>
	/// Velocity gains gravity*dt and MoveDist becomes Velocity*dt. From rest, with gravity
	/// (0,-9.81,0) and dt 0.02, the velocity becomes (0,-0.1962,0) and MoveDist (0,-0.003924,0).
	/// </summary>
	static void UpdateBodies(List<BC_Body> bodies,float dt, Vector3 gravity)
	{				
		for (int i = bodies.Count - 1; i >= 0; --i)
		{
			BC_Body b0 = bodies[i];

			if (b0.UseGravity)
			{
				b0.Velocity += gravity * dt;
			}

			b0.MoveDist = b0.Velocity * dt;

			// Reset collision flag.
			b0.HasCollision = false;
			b0.IgnoreColl = null;
		}
	}

	/// <summary>
	/// Milliseconds per Stopwatch tick, so ElapsedTicks*ClockFreq is a time in milliseconds.
	/// </summary>
	static readonly float ClockFreq = 1000.0f / Stopwatch.Frequency;

	static void SendBodyEvents(List<BC_Body> bodies)
	{
		for (int i = bodies.Count - 1; i >= 0; --i)
		{
			BC_Body b = bodies[i];
			if( b != null )
				b.SendEvents();
		}
	}

	static void CollideAndSolve(BC_ColliderHolder allCols,BC_SpaceHash space,int level,List<BC_SpaceHash.HashData> savedSpaceList)
	{
		List<BC_Body> dynBodies = allCols.GetDynamicBodies();

		CollideAndMove(dynBodies,space,level,savedSpaceList);
	}

	/// <summary>
	/// UpdateBodies runs first because the sweeps read the MoveDist it sets; events go out only
	/// after every body has moved.
	/// </summary>
	static void UpdateWorld(BC_ColliderHolder cols,float dt,BC_Data data,IDebugHook debugHook,List<BC_SpaceHash.HashData> savedSpaceList)
	{
		List < BC_Body > dynBodies =  cols.GetDynamicBodies();

		// Update all users vel. and move dist.
		UpdateBodies(dynBodies,dt, data.Gravity);

		List<BC_Collider> dynCols =  cols.GetDynamicColliders();
		for (int i = dynCols.Count - 1; i >= 0; --i)
		{
			dynCols[i].ResetShape();
		}

		List<BC_Collider> dynTrigs = cols.GetDynamicTriggers();
		for (int i = dynTrigs.Count - 1; i >= 0; --i)
		{
			dynTrigs[i].ResetShape();
		}

		// The hash fetch and the collision pass are timed separately. Events are sent after the
		// second watch stops, so their cost is not counted in CollideTime.
		if( debugHook != null )
		{
			Stopwatch watch = Stopwatch.StartNew();
			
			BC_SpaceHash space = cols.GetDynamicHash();
			
			watch.Stop();
			debugHook.HashTime = watch.ElapsedTicks*ClockFreq;

			watch = Stopwatch.StartNew();
			
			CollideAndSolve(cols,space,data.Iterations,savedSpaceList);

			watch.Stop();
			
			// Send out collision and trigger events.
			SendBodyEvents(dynBodies);

			debugHook.CollideTime = watch.ElapsedTicks*ClockFreq;
		}
		else
		{
			BC_SpaceHash space = cols.GetDynamicHash();
			
			CollideAndSolve(cols,space,data.Iterations,savedSpaceList);
			
			// Send out collision and trigger events.
			SendBodyEvents(dynBodies);
		}
	}
}
