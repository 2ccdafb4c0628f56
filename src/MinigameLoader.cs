/*
 * Runs the transition scene between launch and game: it optionally plays a sound after _soundTime
 * seconds, and once the animation stops it runs the callback registered beforehand; registering
 * again replaces any earlier callback.
 */
using UnityEngine;

public class MinigameLoader : MonoBehaviour {

	private static OnDoneFunc onDone;
	
	public delegate void OnDoneFunc ();
	
	public static void RegisterOnDone (OnDoneFunc f) {
		
		onDone = f;
	}

	

	void Update () {
		
		if (!playedSnd) {
			timer += Time.deltaTime;
			if (timer >= _soundTime) {
				playedSnd = true;
				
				if (_sound != null) {
					SoundPlayer.Instance.CreateSound(_sound, true, null);
				}
			}
		}
		
		if (!_anim.isPlaying) {
			// Clearing the callback before calling it makes it fire once, even though Update keeps
			// seeing the stopped animation.
			OnDoneFunc func = onDone;
			onDone = null;
			
			if (func != null) {
				func();
			}
		}
	}
	
	
	
	[SerializeField]
	private Animation _anim;
	
	[SerializeField]
	private SoundClip _sound;
	
	[SerializeField]
	private float _soundTime;
	
	
	private float timer;
	private bool playedSnd;
	
}
