/*
 * Cancels a state once a scan finds another entity, either within a sphere or within a forward
 * cone. It can ignore entities closer than a minimum radius. Scans run at a fixed interval, and
 * the found entity is passed on as the next state's target.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Ittle 2/NPC/Cancellers/Target scan canceller")]
public class TargetScanCanceller : AIStateCanceller
{
	[SerializeField]
	bool _useAngle;

	[SerializeField]
	bool _useMinRadius;

	[SerializeField]
	LayerMask _traceLayer;

	[SerializeField]
	float _radius = 1f;

	/// <summary>
	/// When using _useMinRadius, this is the radius around the enemy that all eligable targets must
	/// be outside of.
	/// </summary>
	[SerializeField]
	float _minRadius = 1f;

	[SerializeField]
	float _angle = 90f;

	[SerializeField]
	float _traceInterval = 0.1f;

	protected override CancellerInstance DoEnable(Entity forEntity, AIState state, AIState.StateData stateData)
	{
		return new Canceller(this, forEntity);
	}

	class Canceller : CancellerInstance
	{
		int layerMask;
		float radius;
		/// <summary>
		/// Squared minimum radius, so distances can be compared without square roots.
		/// </summary>
		float minRadius2;
		/// <summary>
		/// Holds the cosine of half the cone angle rather than degrees; for 90 degrees it is about
		/// 0.707.
		/// </summary>
		float angle;
		float timer;
		float interval;

		bool traceCone;
		bool useMinRadius;

		Entity foundEntity;

		public Canceller(TargetScanCanceller cancel, Entity entity)
			: base(cancel, entity)
		{
			layerMask = cancel._traceLayer.value;

			radius = cancel._radius;
			minRadius2 = cancel._minRadius * cancel._minRadius;

			useMinRadius = cancel._useMinRadius;

			// A zero timer makes the first update scan straight away.
			timer = 0;
			interval = cancel._traceInterval;

			if ( cancel._useAngle )
			{
				traceCone = true;
				angle = Mathf.Cos(cancel._angle * Mathf.Deg2Rad * 0.5f);
			}
		}

		public override AIState.StateData GetResultData()
		{
			return new AIState.StateData(foundEntity);
		}

		// Reusable overlap callback, avoids allocating one per trace
		class EntityScanFunc : IBC_OverlapFunc
		{
			public Entity result;

			Entity me;
			Vector3 baseWP;
			float minRadius2;
			bool useMinRadius;

			public EntityScanFunc()
			{
			}

			public void Setup(Entity me, Vector3 baseWP, float minRadius2, bool useMinRadius)
			{
				this.result = null;
				this.me = me;
				this.baseWP = baseWP;
				this.minRadius2 = minRadius2;
				this.useMinRadius = useMinRadius;
			}

			public bool HandleHit(BC_OverlapHit hit)
			{
				Entity ittle = hit.collider.GetComponent<Entity>();
				if ( ittle != null && ittle != me )
				{
					if ( useMinRadius )
					{
						// Skips hits that are too close. A minimum radius of 1 gives minRadius2 of
						// 1, so an entity 0.5 away (0.25 squared) is ignored.
						if ( (ittle.WorldPosition - baseWP).sqrMagnitude < minRadius2 )
						{
							return false;
						}
					}
					result = ittle;
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		EntityScanFunc savedFunc = new EntityScanFunc();

		private bool UpdateTrace()
		{
			Vector3 baseWP = entity.WorldPosition;
			if ( !traceCone )
			{
				EntityScanFunc func = savedFunc;
				savedFunc.Setup(entity, baseWP, minRadius2, useMinRadius);
				// The sphere is centered on the trace position, while the minimum radius is
				// measured from the world position.
				BC_Tracing.Instance.OverlapSphereAll(entity.WorldTracePosition, radius, func, layerMask);

				if ( func.result != null )
				{
					foundEntity = func.result;
					return true;
				}
			}
			else
			{
				// In cone mode the first eligible hit in the returned list is taken.
				List<BC_TraceHit> results = PhysicsUtility.ConeTraceAll(entity.WorldTracePosition, entity.ForwardVector, radius, angle, layerMask, true);
				for ( int i = 0; i < results.Count; i++ )
				{
					Entity ent = results[i].collider.GetComponent<Entity>();
					if ( ent != null && ent != entity )
					{
						if ( useMinRadius )
						{
							if ( (ent.WorldPosition - baseWP).sqrMagnitude < minRadius2 )
							{
								// Applies the same minimum-radius rule as the sphere callback.
								continue;
							}
						}
						foundEntity = ent;
						return true;
					}
				}
			}

			return false;
		}

		public override bool Update()
		{
			timer -= Time.deltaTime;
			if ( timer < 0 )
			{
				// Each scan resets the timer to the interval, so with 0.1 seconds scans run about
				// ten times a second.
				timer = interval;
				return UpdateTrace();
			}
			return false;
		}
	}
}
