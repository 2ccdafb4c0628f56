/*
 * Wraps one looping AudioSource that plays a single MusicSong and ticks the song's fades each
 * frame. The component enables itself in PlaySong and disables itself when a song stops or its
 * fade-out completes, so Update runs only while a song is present.
 */
using UnityEngine;

public class TrackPlayer : MonoBehaviour {
	[SerializeField] private AudioSource _audioSource;

	private MusicSong currentSong;
	public MusicSong CurrentSong
	{
		get {
			return currentSong;
		}
	}

	public AudioSource AudioSource
	{
		get {
			return _audioSource;
		}
	}

	private void Awake() {
		if(_audioSource == null)
			_audioSource = gameObject.AddComponent<AudioSource>();
		// Looping, ignoring listener volume and bypassing effects apply to every song played on
		// this source.
		_audioSource.playOnAwake = false;
		_audioSource.ignoreListenerVolume = true;
		_audioSource.bypassEffects = true;
		_audioSource.loop = true;
    }

	private float musicVolume = 0.8f;
	/// <summary>
	/// The source volume is scaled by the song's own volume, and BaseVolume is updated so fades in
	/// progress use the new level.
	/// </summary>
	public float Volume {
		get { return musicVolume; }
		set {
			if(currentSong != null)
				_audioSource.volume = value * currentSong.SongVolume;
			else
				_audioSource.volume = value;
			musicVolume = value;
			if(currentSong != null)
				currentSong.BaseVolume = value;
		}
	}


	public void PlaySong(MusicSong song, float fadeTime = 0f, float startTime = 0f) {
		// The previous song stops at once so the new one takes over the source.
		StopSong(0f);
		currentSong = song;
		currentSong.StartSong(_audioSource, musicVolume, fadeTime, startTime);
		enabled = true;
	}

	private void Update() {
		if(currentSong != null) {
			if(!currentSong.Update()) {
				currentSong = null;
				enabled = false;
			}
		}
	}
	
	public void StopSong(float fadeTime = 0f)
	{
		// Zero stops at once. A nonzero time with no song does nothing; otherwise the song fades
		// out and Update clears it when done.
		if(fadeTime == 0f)
		{
            _audioSource.Stop();
            currentSong = null;
            enabled = false;
		}
		else if(currentSong != null)
		{
			currentSong.FadeOut(fadeTime);
		}
	}
}
