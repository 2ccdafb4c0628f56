/*
 * Moves this object with a target at the offset taken in Awake and copies the target's Euler
 * angles scaled per axis by _rotMask, so a mask of (0,1,0) keeps only yaw.
 */
using UnityEngine;

namespace Minigames.Snowboard {
	public class FollowTransform : MonoBehaviour {

    	void Awake () {
    		myTrans = transform;
    		dist = myTrans.position - _target.position;
		}
    
		void LateUpdate () {
			if (_target != null) {
				myTrans.position = (_target.position + dist);
				
				// Euler angles come back in the range 0 to 360, so a mask of 0.5 turns 270 into
				// 135.
				Vector3 rot = _target.eulerAngles;
				rot.x *= _rotMask.x;
				rot.y *= _rotMask.y;
				rot.z *= _rotMask.z;
				myTrans.localEulerAngles = rot;
			}
		}
	
		
		[SerializeField]
		private Transform _target;
		
		[SerializeField]
		private Vector3 _rotMask = Vector3.zero;
		
		
		private Vector3 dist;
		private Transform myTrans;
	
	}
}
