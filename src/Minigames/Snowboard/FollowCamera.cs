/*
 * Keeps a camera trailing a target, easing in sideways and following only part of the target's
 * depth.
 */
using UnityEngine;

namespace Minigames.Snowboard {
	public class FollowCamera : MonoBehaviour {
		
		void Awake () {
			if (_target != null) {
				dist = transform.position - _target.position;
			}
		}
		
		void LateUpdate () {
			if (_target != null) {
				Vector3 end = (_target.position - transform.position);
				
				// Sideways catch-up grows smoothly with distance: with _fuzz.x 4 and the target 2
				// units across, st is 0.5 and the camera moves 1 unit.
				float st = Mathf.Clamp01(Mathf.Abs(end.x / _fuzz.x));
				end.x = Mathf.SmoothStep(0, 1, st) * end.x;
				
				// Traced through the next line, the new z is a quarter of the target's z plus
				// dist.z.
				end.z = Mathf.Lerp(end.z, -transform.position.z, 0.75f);
				
				transform.position = (end + transform.position) + dist;
			}
		}
		
		
		[SerializeField]
		private Transform _target;
		
		[SerializeField]
		private Vector2 _fuzz = Vector2.zero;
		
		private Vector3 dist;
	}
}
