/*
 * Layered music control. MusicSelector keeps layers sorted by ascending priority, and only the
 * last one drives the single MusicPlayer. MusicPlayer crossfades between two TrackPlayer
 * components by swapping which one is main. It can start a friend song at the current song's
 * playback time. A song set on a lower layer is only recorded, and it plays once the layers above
 * it are stopped.
 */
using System.Collections.Generic;
using UnityEngine;

[PersistentScriptableObject]
public class MusicLayer : ScriptableObject {
    public int Prio {
        get { return _prio; }
    }

    /// <summary>
    /// Higher values sort later in MusicSelector's list, and the last layer is the audible one.
    /// </summary>
    [SerializeField] private int _prio;
}

public class MusicPlayer : MonoBehaviour {
    private static MusicPlayer instance = null;
    public static MusicPlayer Instance {
        get {
            if(instance == null) {
                instance = SystemRoot.FindOrMakeSystemObject<MusicPlayer>("MusicPlayer");
                GameObject.DontDestroyOnLoad(instance);
            }
            return instance;
        }
    }

    public static bool InstanceExists {
        get {
            return instance != null;
        }
    }

	/// <summary>
	/// Index of the track holding the audible song; crossfades move it to the other track.
	/// </summary>
	private int mainTrackIndex = 0;
	/// <summary>
	/// Two tracks let one fade out while the other fades in.
	/// </summary>
	private TrackPlayer[] musicTracks = new TrackPlayer[2];

	private float volume = 1;

	private void Awake() {
		for(int i = 0; i < musicTracks.Length; i++) {
			if(musicTracks[i] == null)
				musicTracks[i] = gameObject.AddComponent<TrackPlayer>();
		}
		// TrackPlayer volume starts at 0.8, so both tracks end up with that value through the
		// setter.
		MusicVolume = musicTracks[0].Volume;
	}

	public MusicSong CurrentSong
	{
		get { return musicTracks[mainTrackIndex].CurrentSong; }
	}

	public float MusicVolume
	{
		get { return volume; }
		set
		{
			volume = value;
			musicTracks[0].Volume = musicTracks[1].Volume = volume;
		}
	}

	/// <summary>
	/// Waits until the end of the frame, then copies the main track's sample position onto the new
	/// track so the two songs stay in step.
	/// </summary>
	System.Collections.IEnumerator syncFix(TrackPlayer toSync, TrackPlayer withSource) {
		yield return new WaitForEndOfFrame();
		if(toSync != null && withSource != null && toSync.AudioSource.isPlaying && withSource.AudioSource.isPlaying) {
			toSync.AudioSource.timeSamples = withSource.AudioSource.timeSamples;
		}
	}

	/// <summary>
	/// With a null song or zero fade, it switches hard on the current main track. Otherwise it
	/// fades the main track out and starts the song on the other track, using an idle one if
	/// available, else the quietest. That track becomes main. For a friend song the new one starts
	/// at the current time and the fade shrinks to 60%: 2 s becomes 1.2 s.
	/// </summary>
	public void PlaySong(MusicSong song, float crossFadeTime = 0f)
	{
		if(song == null || crossFadeTime == 0f)
		{
			musicTracks[mainTrackIndex].StopSong(crossFadeTime);
			if(song != null)
				musicTracks[mainTrackIndex].PlaySong(song, crossFadeTime);
		}
		else
		{
			MusicSong currentSong = musicTracks[mainTrackIndex].CurrentSong;
			float startTime = 0;
			bool performSyncFix = false;
			if(currentSong != null && currentSong.HasFriend(song)) {
				// A negative start time makes SongPart.Play seek to that many seconds rather than
				// delay.
				startTime = -currentSong.CurrentTime;
				crossFadeTime *= 0.6f;
				performSyncFix = true;
			}
			musicTracks[mainTrackIndex].StopSong(crossFadeTime);
			float lowestVolume = float.MaxValue;
			int lowest = -1;
			for(int i = 0; i < musicTracks.Length; i++)
			{
				if(i == mainTrackIndex)
					continue;
				if(musicTracks[i].CurrentSong == null)
				{
					lowest = i;
					break;
				}
				if(musicTracks[i].Volume < lowestVolume)
				{
					lowestVolume = musicTracks[i].Volume;
					lowest = i;
				}
			}
			musicTracks[lowest].PlaySong(song, crossFadeTime, startTime);
			if(performSyncFix) {
				StartCoroutine(syncFix(musicTracks[lowest], musicTracks[mainTrackIndex]));
			}
			mainTrackIndex = lowest;
		}
	}

	public void StopSong(float fadeTime = 0f)
	{
		musicTracks[mainTrackIndex].StopSong(fadeTime);
	}
}

public class MusicSelector : MonoBehaviour {
    private static MusicSelector instance;

    /// <summary>
    /// Remembers the song and fade time chosen for one layer until it becomes, or already is, the
    /// top layer.
    /// </summary>
    private class LayerData {
        private MusicLayer layer;
        private MusicSong currentSong;
        private float fadeTime;

        public LayerData(MusicLayer layer) {
            this.layer = layer;
        }

        public void SetSong(MusicSong song, float fadeTime) {
            currentSong = song;
            this.fadeTime = fadeTime;
        }

        /// <summary>
        /// A null song stops the player instead.
        /// </summary>
        public void Start() {
            if(currentSong != null)
                MusicPlayer.Instance.PlaySong(currentSong, fadeTime);
            else
                MusicPlayer.Instance.StopSong(fadeTime);
        }

        public void Stop() {
            MusicPlayer.Instance.StopSong(fadeTime);
        }

        public MusicSong CurrentSong {
            get { return currentSong; }
        }

        public MusicLayer Layer {
            get { return layer; }
        }

        public int Prio {
            get { return layer.Prio; }
        }
    }

    private List<LayerData> layers = new List<LayerData>();

    /// <summary>
    /// The active layer is the last entry, compared by reference.
    /// </summary>
    private bool IsLayerActive(LayerData layer) {
        if(layers.Count == 0) return false;
        return((object)layer == layers[layers.Count - 1]);
    }

    private void DoPushSong(LayerData toLayer, MusicSong song, float fadeTime) {
        toLayer.SetSong(song, fadeTime);
        if(IsLayerActive(toLayer)) {
            toLayer.Start();
        }
    }

    /// <summary>
    /// An existing layer just gets the new song. A new layer is inserted before the first layer
    /// with a higher priority, so equal priorities go after the existing ones. Example: priorities
    /// [1,5] plus a new 3 give [1,3,5], and the new layer stays silent.
    /// </summary>
    public void PlaySong(MusicLayer layer, MusicSong song, float fadeTime = 0) {
        for(int i = 0; i < layers.Count; i++) {
            if(layers[i].Layer == layer) {
                DoPushSong(layers[i], song, fadeTime);
                return;
            }
        }

        LayerData newData = new LayerData(layer);

        for(int i = 0; i < layers.Count; i++) {
            if(layers[i].Prio > layer.Prio) {
                layers.Insert(i, newData);
                DoPushSong(newData, song, fadeTime);
                return;
            }
        }
        layers.Add(newData);
        DoPushSong(newData, song, fadeTime);
    }

    /// <summary>
    /// Stopping the top layer fades out with the given time and restarts the next layer using that
    /// layer's own stored fade time. Stopping a lower layer only removes it.
    /// </summary>
    public void StopLayer(MusicLayer layer, float fadeTime = 0) {
        for(int i = layers.Count - 1; i >= 0; i--) {
            if(layers[i].Layer == layer) {
                if(IsLayerActive(layers[i])) {
                    layers[i].SetSong(null, fadeTime);
                    layers[i].Stop();
                    layers.RemoveAt(i);
                    if(layers.Count > 0)
                        layers[layers.Count - 1].Start();
                } else {
                    layers.RemoveAt(i);
                }
                return;
            }
        }
    }

    /// <summary>
    /// Returns the recorded song even when its layer isn't audible, and null for an unknown layer.
    /// </summary>
    public MusicSong CurrentSong(MusicLayer forLayer) {
        for(int i = layers.Count - 1; i >= 0; i--) {
            if(layers[i].Layer == forLayer)
                return layers[i].CurrentSong;
        }
        return null;
    }

    public static MusicSelector Instance {
        get {
            if(instance == null) {
                instance = SystemRoot.FindOrMakeSystemObject<MusicSelector>("MusicSelector");
            }
            return instance;
        }
    }
}
