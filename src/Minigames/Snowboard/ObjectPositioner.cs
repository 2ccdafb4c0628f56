/*
 * Fills an area around a track with scenery clones and keeps them wrapping around it. Awake spawns
 * _objectsPerType copies of each prefab, scattered within _size of the track. Update moves any
 * clone that drifts past the area plus a border to just beyond the opposite edge. MoveObjects
 * shifts every clone by a delta and forwards it to listeners, and the next Update then skips its
 * wrap pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Minigames.Snowboard {
	
	public class ObjectPositioner : MonoBehaviour {
		
		void Awake () {
			
			Vector3 p = _trackTrans.position;
			
			foreach (GameObject prefab in _objects) {
				Transform trans = prefab.transform;
				
				Vector3 prefabLocalP = trans.localPosition;
				Quaternion prefabLocalR = trans.localRotation;
				Vector3 prefabLocalS = trans.localScale;
				
				for (int i = _objectsPerType; i > 0; i--) {
					
					GameObject ob = (GameObject) GameObject.Instantiate(prefab);
					
					Transform obTrans = ob.transform;
					allObjects.Add(obTrans);
					
					obTrans.localPosition = prefabLocalP;
					obTrans.localRotation = prefabLocalR;
					obTrans.localScale = prefabLocalS;
					// After parenting, the clone takes a random x and y within _size of the track,
					// and then its local z is reset to the prefab's local z.
					obTrans.parent = transform;
					obTrans.position = p + new Vector3(
						UnityEngine.Random.Range(-1f, 1f) * _size.x,
						UnityEngine.Random.Range(-1f, 1f) * _size.y,
						0);
					
					Vector3 localP = obTrans.localPosition;
					localP.z = prefabLocalP.z;
					obTrans.localPosition = localP;
				}
			}
			
			Update();
		}
		
		private static bool IsOutside (Vector3 P, Vector3 bP, Vector2 size, float border) {
			
			Vector3 D = bP - P;
			if (Mathf.Abs(D.x) > size.x + border) {
				return true;
			}
			if (Mathf.Abs(D.y) > size.y + border) {
				return true;
			}
			
			return false;
		}
		
		void Update () {
			
			// Set by MoveObjects, so the next Update after a manual shift skips wrapping once and
			// clears the flag.
			if (updatedThisFrame) {
				updatedThisFrame = false;
				return;
			}
			
			Vector3 myP = transform.position;
			
			Vector3 Z = Vector3.forward;
			Vector3 bDir = _trackTrans.forward;
			
			// Finds the point on the track's forward line at this object's z: with the track at z
			// 0 heading (0, -0.6, 0.8) and the object at z 8, dist is 10 and p lies 6 below the
			// track.
			float dist = Vector3.Dot(myP - _trackTrans.position, Z) / Vector3.Dot(bDir, Z);
			Vector3 p = _trackTrans.position + bDir * dist;
			
			// With _size.x 10, an object at C.x -14 is past the 13-unit limit and moves to between
			// 10 and 13 on the far side, inside the border, so it does not wrap straight back.
			float border = 3;
			
			foreach (Transform oTrans in allObjects) {
				
				Vector3 pO = oTrans.position;
				Vector3 C = pO - p;
				
				if (C.x < -_size.x - border) {
					pO.x = p.x + _size.x + UnityEngine.Random.value * border;
					oTrans.position = pO;
				} else if (C.x > _size.x + border) {
					pO.x = p.x - _size.x - UnityEngine.Random.value * border;
					oTrans.position = pO;
				}
				
				// The y check uses the pO already changed by any x wrap, so an object past a
				// corner wraps on both axes.
				if (C.y < -_size.y - border) {
					pO.y = p.y + _size.y + UnityEngine.Random.value * border;
					oTrans.position = pO;
				} else if (C.y > _size.y + border) {
					pO.y = p.y - _size.y - UnityEngine.Random.value * border;
					oTrans.position = pO;
				}
			}
		}
		
		public void MoveObjects (Vector3 D) {
			foreach (Transform trans in allObjects) {
				trans.position += D;
			}
			
			updatedThisFrame = true;
			
			if (_listeners != null) {
				// Listeners receive the same delta through OnObjectMove, last to first, and null
				// entries are skipped; without the option flag, SendMessage logs an error when no
				// receiver exists.
				for (int i = _listeners.Length - 1; i >= 0; i--) {
					GameObject ob = _listeners[i];
					
					if (ob != null) {
						ob.SendMessage("OnObjectMove", D);
					}
				}
			}
		}
		
		
		
		[SerializeField]
		private int _objectsPerType = 12;
		
		[SerializeField]
		private Transform _trackTrans;
		
		[SerializeField]
		private GameObject[] _objects;
		
		[SerializeField]
		private Vector2 _size = Vector2.one;
		
		[SerializeField]
		private GameObject[] _listeners;
		
		private List<Transform> allObjects = new List<Transform>();
		
		private bool updatedThisFrame;
		
	}
}
