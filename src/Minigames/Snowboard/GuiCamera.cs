/*
 * On each left mouse press, casts a ray from this camera through the cursor and sends OnClick to
 * the first collider's object hit within 100000 units, with no error if nothing handles it.
 */
using UnityEngine;

namespace Minigames.Snowboard {
	public class GuiCamera : MonoBehaviour {
		
		void Awake () {
			if (_camera == null) {
				// Falls back to the Camera on this object when none is assigned.
				_camera = GetComponent<Camera>();
			}
		}
		
		private void ClickObject (GameObject obj) {
			
			obj.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}
		
		private void TraceObjects (Vector3 screenP) {
			Ray ray = _camera.ScreenPointToRay(screenP);
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, 100000)) {
				ClickObject(hit.collider.gameObject);
			}
		}
		
		void Update () {
			if (Input.GetMouseButtonDown(0)) {
				TraceObjects(Input.mousePosition);
			}
		}
		
		
		[SerializeField]
		private Camera _camera;
	}
}
