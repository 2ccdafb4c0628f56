/*
 * Moves a projector with a target at its Awake offset. Each frame it rescales and rolls the
 * projector to match how the target's up and right axes lie against the projection direction, and
 * it deactivates itself once the target goes inactive.
 */
using UnityEngine;

namespace Minigames.Snowboard {
	public class FollowProjector : MonoBehaviour {
		
		void Awake () {
			myTrans = transform;
			dist = myTrans.position - _target.position;
			
			startAspect = _proj.aspectRatio;
			startSize = _proj.orthographicSize;
		}
		
		void LateUpdate () {
			if (_target != null) {
				if (!_target.gameObject.activeInHierarchy) {
					gameObject.SetActive(false);
				}
				
				myTrans.position = (_target.position + dist);
				
				Vector3 dir = transform.forward;
				Vector3 dirUp = _target.up;
				Vector3 dirRight = _target.right;
				
				// Near 0 when the target's up axis is parallel to the projection direction and 1
				// when perpendicular; 1.0001 keeps the root's argument above zero.
				float orthUp = Mathf.Sqrt(1.0001f - Mathf.Abs(Vector3.Dot(dir, dirUp)));
				float orthRight = Mathf.Sqrt(1.0001f - Mathf.Abs(Vector3.Dot(dir, dirRight)));
				
				// Grows as orthUp shrinks, from 1 at orthUp 1 to about 10 at its minimum; at
				// orthUp 0.5 the size is 0.55 times the start and area is about 1.83.
				float area = 1.1f / (0.1f + orthUp);
				
				float aspect = startAspect * (0.1f + 0.9f * orthRight) * area;
				
				_proj.orthographicSize = startSize * (0.1f + 0.9f * orthUp);
				_proj.aspectRatio = aspect;
				
				// Projects the target's right axis onto the plane facing the projection direction,
				// then rolls the projector about its forward axis by that vector's angle in
				// degrees.
				Vector3 orthRightRot = dirRight - dirRight * (Vector3.Dot(dir, dirRight));
				Vector3 newOrthRightRot = orthRightRot.normalized;
				
				float rot = Mathf.Atan2(newOrthRightRot.y, newOrthRightRot.x) * 180f/ Mathf.PI;
				
				transform.localRotation = Quaternion.AngleAxis(rot, Vector3.forward);
			}
		}
		
		
		[SerializeField]
		private Transform _target;
		
		[SerializeField]
		private Projector _proj;
		
		private Vector3 dist;
		
		private Transform myTrans;
		
		private float startSize;
		private float startAspect;
		
	}
}
