/*
 * Title screen of the minigame: mapped start buttons load the level scene, and quit buttons end
 * the minigame through MinigameController, returning to the scene it was launched from.
 */
using UnityEngine;

namespace Minigames.Snowboard {
	public class ScreenTitle : MonoBehaviour {
		
		void Start () {
			listener = _input.RegisterButtonDown(_startBtns, ClickedStart, -1);
			quitListener = _input.RegisterButtonDown(_quitBtns, ClickedQuit, -1);
		}
		
		/// <summary>
		/// Stops both listeners when this object is destroyed; either may still be null if Start
		/// never ran.
		/// </summary>
		void OnDestroy () {
			if (listener != null)
				listener.Stop();
			if (quitListener != null)
				quitListener.Stop();
		}
		
		
		private void GUI_ClickedStart ()
		{
			Application.LoadLevel(_levelScene);
		}
		
		private void ClickedStart (InputButton btn) {
			GUI_ClickedStart();
		}
		
		private void ClickedQuit (InputButton btn) {
			
			MinigameController.EndCurrentGame();
		}
		
		
		[SerializeField]
		private MappedInput _input;
		
		[SerializeField]
		private InputButton[] _startBtns;
		
		[SerializeField]
		private InputButton[] _quitBtns;
		

		[SerializeField]
		private string _levelScene = "level";
		
		
		private MappedInput.ButtonEventListener listener;
		private MappedInput.ButtonEventListener quitListener;
		
	}
}
