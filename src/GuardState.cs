/*
 * A guard state that plays an animation and scans a sphere around itself for any other entity at a
 * set interval. It ends once the found entity is within range and, when an angle is set, inside
 * the facing cone. The found entity is handed to the next state as its target. A target that
 * leaves range is dropped and scanning resumes.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/States/Guard")]
public class GuardState : AIState
{
	[SerializeField]
	private string _anim;

	[SerializeField]
	private float _angle;

	[SerializeField]
	private float _distance = 2;

	[SerializeField]
	private float _checkInterval = 0.25f;

	[SerializeField]
	private LayerMask _traceLayer;

	class EntityFunc : IBC_OverlapFunc
	{
		public Entity result;

		Entity except;

		public EntityFunc()
		{
		}

		public void Setup(Entity except)
		{
			// Clears the previous result because one shared instance serves every scan.
			this.result = null;
			this.except = except;
		}

		public bool HandleHit(BC_OverlapHit hit)
		{
			Entity ent = hit.collider.GetComponent<Entity>();
			if ( ent != null && ent != except )
			{
				result = ent;
				return true;
			}
			return false;
		}
	}

	public class State : StateInstance
	{
		int traceLayer;
		float distance;
		float angle;
		float cosAngle;
		float interval;

		float timer;

		Entity target;

		public State(Entity entity, GuardState state)
			: base(entity, state)
		{
			traceLayer = state._traceLayer.value;
			distance = state._distance;

			angle = state._angle;
			// Stores the cosine of half the cone angle. For 90 degrees this is cos 45°, about
			// 0.707, which is later compared against a dot product.
			cosAngle = Mathf.Cos( angle * Mathf.Deg2Rad * 0.5f );

			interval = state._checkInterval;
			// A zero timer makes the first update scan at once.
			timer = 0;

			if ( !string.IsNullOrEmpty(state._anim) )
			{
				entity.PlayAnimation(state._anim, 0);
			}
			else
			{
				entity.PlayAnimation( entity.DefaultAnimName, 0 );
			}
		}

		/// <summary>
		/// One static callback is shared by all guard instances, so FindEntity resets it on every
		/// call.
		/// </summary>
		static EntityFunc savedFunc = new EntityFunc();

		protected override StateData DoGetNextStateData()
		{
			return new StateData(target);
		}

		private static Entity FindEntity(Vector3 pos, float radius, int layer, Entity except)
		{
			EntityFunc func = savedFunc;
			func.Setup(except);

			BC_Tracing.Instance.OverlapSphereAll(pos, radius, func, layer);

			return func.result;
		}

		protected override bool DoUpdate()
		{
			if ( target == null )
			{
				timer -= Time.deltaTime;
				if ( timer <= 0 )
				{
					timer = interval;

					Entity found = FindEntity(entity.WorldPosition, distance, traceLayer, entity);
					if ( found != null )
					{
						target = found;
					}
				}
				return true;
			}
			else
			{
				Vector3 dist = target.WorldPosition - entity.WorldPosition;
				if ( dist.sqrMagnitude < distance * distance )
				{
					// An angle of zero means no cone check, so being in range is enough to finish.
					if ( angle == 0 )
					{
						return false;
					}

					float dp = Vector3.Dot(entity.ForwardVector, dist.normalized);
					// A dot product above the half-angle cosine means the target lies inside the
					// cone.
					if ( dp > cosAngle )
					{
						return false;
					}
				}
				else
				{
					target = null;
				}

				return true;
			}
		}
	}

	protected override StateInstance DoStartState(Entity entity, AIState prev, StateData data)
	{
		return new State(entity, this);
	}
}
