/*
 * Handles the OnClick sent by GuiCamera by relaying the configured message name to _target, or to
 * this object's own components when no target is set.
 */
using UnityEngine;

namespace Minigames.Snowboard {
	public class GuiClickMessage : MonoBehaviour {
		
		private void OnClick () {
			
			if (_target == null) {
				SendMessage(_message, SendMessageOptions.DontRequireReceiver);
			} else {
				_target.SendMessage(_message, SendMessageOptions.DontRequireReceiver);
			}
		}
		
		
		[SerializeField]
		private GameObject _target;
		
		[SerializeField]
		private string _message;
		
	}
}
