/*
 * Cancels once the entity has stayed visible to a camera for a minimum continuous time, or stayed
 * invisible when tracking is turned off. Visibility is tested by moving a stored bounding box to
 * the entity and checking it against the camera's frustum planes.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/Cancellers/On Screen Canceller")]
public class OnScreenCanceller : AIStateCanceller
{
	[SerializeField]
	private string _cameraName;

	[SerializeField]
	private float _minTime;

	[SerializeField]
	private bool _trackOnScreen = true;

	protected override CancellerInstance DoEnable(Entity forEntity, AIState state, AIState.StateData stateData)
	{
		return new Canceller(this, forEntity);
	}

	class Canceller : CancellerInstance
	{
		Entity toTrack;
		Camera camera;

		Bounds bounds;
		Vector3 boundsOff;

		bool trackOn;
		float minTime;
		float timer;

		UnityEngine.Plane[] savedPlanes;

		public Canceller(OnScreenCanceller state, Entity entity)
			: base(state, entity)
		{
			toTrack = entity;

			timer = minTime = state._minTime;
			trackOn = state._trackOnScreen;

			camera = TransformUtility.GetByName<Camera>(state._cameraName);
			if ( camera == null )
			{
				// Uses the main camera when the lookup by name gives null.
				camera = Camera.main;
			}

			EntityGraphics graphics = entity.RealGraphics;
			if ( graphics != null )
			{
				bounds = graphics.Bounds;
				// Keeps the offset of the graphics bounds from the entity so the box can follow
				// the entity later.
				boundsOff = bounds.center - entity.WorldPosition;
			}
			else
			{
				// Without graphics, a unit box centered half a unit up is used instead.
				bounds = new Bounds(Vector3.up * 0.5f, Vector3.one);
				boundsOff = Vector3.zero;
			}

			savedPlanes = new UnityEngine.Plane[6];
		}

		private bool IsTrue()
		{
			bounds.center = toTrack.WorldPosition + boundsOff;

			UnityEngine.Plane[] planes = CameraVisibility.CalcPlanes(camera, savedPlanes);

			bool isOnscreen = GeometryUtility.TestPlanesAABB(planes, bounds);

			if ( trackOn )
			{
				return isOnscreen;
			}
			else
			{
				return !isOnscreen;
			}
		}



		public override bool Update()
		{
			if ( IsTrue() )
			{
				timer -= Time.deltaTime;
				if ( timer <= 0 )
				{
					return true;
				}
			}
			else
			{
				// Any frame that breaks the condition restarts the full wait.
				timer = minTime;
			}

			return false;
		}
	}
}
