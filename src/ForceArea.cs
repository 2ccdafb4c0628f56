/*
 * Changes the velocity of objects that stay inside its trigger, based on the chosen mode. Radial
 * pulls toward the position plus offset, directional pushes along a local forward vector, and
 * tangential swirls around the vertical axis. Awake registers for collider events and reads the
 * collider bounds once. Each stay event can check the object's position against those bounds
 * before Move applies the force. The merge and copy hooks keep the world-space forward direction
 * consistent when colliders are combined or copied.
 */
using System;
using UnityEngine;

public class ForceArea : MonoBehaviour, IBC_CollisionEventListener, IBC_TriggerStayListener, IColliderDependent, IColliderSpecialCopy,
   IColliderMergeCheck
{
   public enum ForceMode
   {
      Radial,
      Directional,
      Tangential
   }

   [SerializeField]
   private Vector3 _offset = Vector3.zero;

   [SerializeField]
   private Vector3 _forward = Vector3.forward;

   [SerializeField]
   private float _magnitude = 1;

   [SerializeField]
   private bool _boundsCheck = true;

   [SerializeField]
   private ForceMode _mode;

   BC_Collider betterCollider;
   /// <summary>
   /// Read only in Awake and never refreshed; it keeps its default value when no collider was
   /// registered.
   /// </summary>
   Bounds bounds;

   void IBC_TriggerStayListener.OnTriggerStay(BC_TriggerData data)
   {
      if (!_boundsCheck || bounds.Contains(data.collider.transform.position))
      {
         Move(data.collider.transform);
      }
   }

   bool IColliderMergeCheck.CanMerge(ColliderReference b)
   {
      ForceArea bArea = b.GetComponent<ForceArea>();
      if (bArea != null && _mode == ForceMode.Directional &&
            bArea._mode == ForceMode.Directional)
      {
         // If our forward vectors don't align, don't merge us.
         Vector3 f1 = Forward;
         Vector3 f2 = bArea.Forward;
         float dot = Vector3.Dot(f1,f2);
         // For unit forward vectors this allows angles up to about 18 degrees between the two
         // areas.
         return dot > 0.95f;
      }

      return false;
   }

   void IColliderSpecialCopy.UpdateCopy(IColliderSpecialCopy original)
   {
      ForceArea b = (ForceArea)original;

      Debug.Log("copying "+b+" from "+b.transform.forward+" to " + this +", "+ transform.forward+", "+b.transform.parent);

      // Stores the original's world forward in this object's local space, so Forward gives the
      // same world direction as the original.
      _forward = transform.InverseTransformDirection(b.Forward);
   }

   void IColliderSpecialCopy.ResetTransform()
   {
      // This is the inverse of the conversion in UpdateCopy: it turns the stored local direction
      // back into world space.
      _forward = transform.TransformDirection(_forward);
   }

   void Awake()
   {
      betterCollider = PhysicsUtility.RegisterColliderEvents(gameObject, this);
      if (betterCollider != null)
      {
         bounds = betterCollider.Bounds;
      }
   }

   void OnDestroy()
   {
      PhysicsUtility.UnregisterColliderEvents(betterCollider, this);
   }

   private Vector3 Forward
   {
      get
      {
         return transform.TransformDirection(_forward);
      }
   }

   Vector3 GetForce(Transform trans)
   {
      if (_mode == ForceMode.Radial)
      {
         Vector3 delta = transform.position + _offset - trans.position;
         // Removing height makes the pull horizontal only.
         delta.y = 0;
         float distance = delta.magnitude;
         // The result has a length of about _magnitude at any distance; for example, delta (3,0,4)
         // with magnitude 2 gives (1.2,0,1.6). The epsilon stops a division by zero, so the force
         // is zero at the exact centre.
         return delta * (_magnitude / (distance + 1e-6f));
      }
      else if (_mode == ForceMode.Directional)
      {
         Vector3 forward = transform.TransformDirection(_forward);
         return forward * _magnitude;
      }
      else if (_mode == ForceMode.Tangential)
      {
         Vector3 delta = transform.position + _offset - trans.position;
         delta.y = 0;
         float distance = delta.magnitude;
         // The cross product with up gives a horizontal perpendicular. Scaling by distance makes
         // speed grow with radius: distance 5 and magnitude 2 give length 10, and the centre gives
         // zero.
         delta = Vector3.Cross(delta, Vector3.up).normalized;
         return delta * _magnitude * distance;
      }

      return Vector3.zero;
   }

   void Move(Transform trans)
   {
      Vector3 force = GetForce(trans);

      RigidBodyController rb = trans.GetComponent<RigidBodyController>();
      if (rb != null)
      {
         // The first matching component wins. This controller has its velocity replaced, while the
         // two body types below get the force added on each stay event.
         rb.SetVelocity(force);
         return;
      }

      BC_Body bcRb = trans.GetComponent<BC_Body>();
      if (bcRb != null)
      {
         bcRb.Velocity += force;
         return;
      }

      Rigidbody rigid = trans.GetComponent<Rigidbody>();
      if (rigid != null)
      {
         rigid.velocity += force;
      }
   }
}
