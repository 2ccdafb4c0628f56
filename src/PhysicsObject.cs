/*
 * Rigidbody helper that freezes the body while the game is paused, pushes it along with the
 * velocity of bodies in the triggers it stays in, and can cap its height. Collider events are
 * registered on enable and unregistered on disable. The height cap is fixed in Awake from the
 * starting position plus _maxYOffset.
 */
using UnityEngine;

public class PhysicsObject : UpdateBehaviour, IBC_CollisionEventListener, IBC_TriggerStayListener, IBaseUpdateable, IFixedUpdatable, IPauseListener {
	[SerializeField] bool _limitY = false;
	[SerializeField] float _maxYOffset = 2;

	Rigidbody realBody;
	BC_Collider betterCollider;
	float maxY;

	Vector3 storedVelocity;
	Vector3 storedAngVel;

	void IBC_TriggerStayListener.OnTriggerStay(BC_TriggerData data) {
		BC_Body otherBody = data.collider.Body;
		if(otherBody != null) {
			Vector3 point = data.collider.Shape.GetClosestPoint(transform.position);
			Vector3 otherVelocity = otherBody.Velocity;
			// The other body's velocity is applied as the force, at the point on its shape closest
			// to this object.
			realBody.AddForceAtPosition(otherVelocity, point);
		}
	}

	void IPauseListener.PauseChanged(bool pause) {
		if(realBody == null) {
			return;
		}
		if(pause) {
			// Velocities are saved before the body turns kinematic and restored after it is
			// released, so motion resumes where it stopped.
			storedVelocity = realBody.velocity;
			storedAngVel = realBody.angularVelocity;
		}
		realBody.isKinematic = pause;
		if(!pause) {
			realBody.velocity = storedVelocity;
			realBody.angularVelocity = storedAngVel;
		}
	}

	void IFixedUpdatable.FixedUpdateObject() {
		if(_limitY) {
			Vector3 pos = transform.position;
			// Above the cap while rising, the upward speed is reversed and the position snapped
			// back, e.g. start y 1 with offset 2 gives a cap of 3.
			if(pos.y > maxY) {
				if(realBody.velocity.y > 0) {
					Vector3 vel = realBody.velocity;
					vel.y = -vel.y;
					pos.y = maxY;
					realBody.velocity = vel;
					transform.position = pos;
				}
			}
		}
	}

	void Awake() {
		realBody = GetComponent<Rigidbody>();
		maxY = transform.position.y + _maxYOffset;
	}

	protected override void OnEnable() {
		base.OnEnable();
		betterCollider = PhysicsUtility.RegisterColliderEvents(gameObject, this);
	}

	protected override void OnDisable() {
		PhysicsUtility.UnregisterColliderEvents(betterCollider, this);
		base.OnDisable();
	}
}
