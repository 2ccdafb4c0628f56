/*
 * Runs a menu for browsing and playing music on one music layer. Show binds the layout if needed
 * and builds one song array: inspector songs first, then slots filled by background resource
 * loads. Show also fades the layer out and pauses the listed sources that are playing. Hide stops
 * the layer, resumes those sources and calls the completion callback. Each frame Update polls the
 * pending loads and refreshes the title when the shown slot finishes. The buttons act on currIndex
 * into the shared array.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundTestMenu : MonoBehaviour
{
	public delegate void OnDoneFunc();

	[SerializeField]
	private GameObject _layout;
	[SerializeField]
	private MusicSong[] _songs;
	[SerializeField]
	private string[] _resSongs;
	[SerializeField]
	private MusicLayer _layer;
	[SerializeField]
	private AudioSource[] _sourcesToStop;
	[SerializeField]
	private float _fadeTime = 2.0f;

	private GuiWindow menuRoot;
	private int currIndex;

	private OnDoneFunc onDone;
	private MusicSong[] allSongs;
	private MusicSong currentSong;

	/// <summary>
	/// Loads one asset in the background and writes it into its slot of an array shared with the
	/// menu. Priority is the array length minus the index. With 2 inline and 3 resource songs, slot
	/// 2 gets priority 3 and slot 4 gets priority 1.
	/// </summary>
	private class ResRequest<T> where T : Object
	{
		private T[] array;
		private int index;
		private string res;
		private ResourceRequest req;

		public ResRequest(T[] array, int index, string res)
		{
			this.array = array;
			this.index = index;
			this.res = res;

			req = Resources.LoadAsync<T>(res);
			req.priority = array.Length - index;
		}

		public int Index
		{
			get
			{
				return index;
			}
		}

		public bool Update()
		{
			if (req.isDone)
			{
				// A failed or wrong-typed load leaves the slot null. It still counts as done, so
				// it leaves the pending list.
				array[index] = req.asset as T;

				if (array[index] == null)
					Debug.LogWarning("Error loading " + res);

				return true;
			}

			return false;
		}
	}

	private List<ResRequest<MusicSong>> loadingSongs = new List<ResRequest<MusicSong>>();
	private List<AudioSource> stoppedSources;

	private void Setup()
	{
		GuiBindInData inData = new GuiBindInData(null, null);
		GuiBindData data = GuiNode.Connect(_layout, inData);

		menuRoot = data.GetTracker<GuiWindow>("soundTestRoot");
		data.GetTrackerEvent<IGuiOnclick>("soundTest.back").onclick = ClickedBack;
		data.GetTrackerEvent<IGuiOnclick>("soundTest.play").onclick = ClickedPlay;
		data.GetTrackerEvent<IGuiOnclick>("soundTest.stop").onclick = ClickedStop;
		data.GetTrackerEvent<IGuiOnclick>("soundTest.next").onclick = ClickedNext;
		data.GetTrackerEvent<IGuiOnclick>("soundTest.prev").onclick = ClickedPrev;
	}

	/// <summary>
	/// Show may run before Start, so whichever comes first does the setup.
	/// </summary>
	private void Start()
	{
		if (menuRoot == null)
			Setup();
	}

	private void SetPlayingFlag(bool playing)
	{
		GuiContentData content = new GuiContentData();
		content.SetValue("isPlaying", playing);
		menuRoot.ApplyContent(content, true);
	}

	private void ClickedBack(object ctx)
	{
		Hide();
	}

	private void ClickedPlay(object ctx)
	{
		MusicSong song = GetSong(currIndex);

		if (song != null)
		{
			MusicSong curr = MusicSelector.Instance.CurrentSong(_layer);
			float fade = _fadeTime;

			// With nothing playing, the song starts without a fade. If it is already the playing
			// song, it is stopped at once and started again without a fade. Otherwise the change
			// uses _fadeTime.
			if (curr == null)
				fade = 0.0f;
			else if (curr == song)
			{
				MusicPlayer.Instance.StopSong(0.0f);
				fade = 0.0f;
			}

			MusicSelector.Instance.PlaySong(_layer, song, fade);
			currentSong = song;

			SetPlayingFlag(true);
		}
	}

	private void ClickedStop(object ctx)
	{
		currentSong = null;
		MusicSelector.Instance.PlaySong(_layer, null, _fadeTime);
		SetPlayingFlag(false);
	}

	private void ClickedNext(object ctx)
	{
		// Moving past the end wraps to 0. With no songs the index stays 0 and the title shows
		// '???'.
		currIndex++;

		if (currIndex >= allSongs.Length)
			currIndex = 0;

		UpdateToSong(currIndex);
	}
	private void ClickedPrev(object ctx)
	{
		currIndex--;

		if (currIndex < 0)
			currIndex = allSongs.Length - 1;

		UpdateToSong(currIndex);
	}

	private MusicSong GetSong(int index)
	{
		if (index < 0 || index >= allSongs.Length)
			return null;

		return allSongs[index];
	}
	/// <summary>
	/// Slots still loading or failed to load are null; they show '???' with songLoaded false.
	/// </summary>
	private void UpdateToSong(int index)
	{
		GuiContentData content = new GuiContentData();
		MusicSong song = GetSong(index);

		if (song != null)
		{
			content.SetValue("songTitle", song.SongName);
			content.SetValue("songLoaded", true);
		}
		else
		{
			content.SetValue("songTitle", "???");
			content.SetValue("songLoaded", false);
		}

		menuRoot.ApplyContent(content, true);
	}

	public void Show(OnDoneFunc onDone)
	{
		if (menuRoot == null)
			Setup();

		this.onDone = onDone;
		menuRoot.Show(null, null);

		// Inline songs take slots 0 to _songs.Length-1. Resource songs take the slots after them
		// and stay null until their loads finish.
		allSongs = new MusicSong[_songs.Length + _resSongs.Length];

		for (int i = 0; i < _songs.Length; i++)
			allSongs[i] = _songs[i];

		int startIdx = _songs.Length;

		if (_resSongs.Length > 0)
		{
			// A new list replaces any unfinished requests from an earlier Show; those are no
			// longer polled.
			loadingSongs = new List<ResRequest<MusicSong>>();

			for (int i = 0; i < _resSongs.Length; i++)
				loadingSongs.Add(new ResRequest<MusicSong>(allSongs, i + startIdx, _resSongs[i]));
		}

		currIndex = 0;
		UpdateToSong(currIndex);

		MusicSelector.Instance.PlaySong(_layer, null, _fadeTime * 2);
		SetPlayingFlag(false);

		if (_sourcesToStop != null)
		{
			stoppedSources = new List<AudioSource>();

			// Only sources playing at this moment are paused and remembered, so Hide resumes just
			// those.
			for (int i = _sourcesToStop.Length - 1; i >= 0; i--)
			{
				AudioSource src = _sourcesToStop[i];

				if (src != null && src.isPlaying)
				{
					stoppedSources.Add(src);
					src.Pause();
				}
			}
		}
	}
	public void Hide()
	{
		MusicSelector.Instance.StopLayer(_layer, _fadeTime);

		if (stoppedSources != null)
		{
			for (int i = stoppedSources.Count - 1; i >= 0; i--)
			{
				AudioSource src = stoppedSources[i];

				if (src != null)
					src.Play();
			}

			stoppedSources = null;
		}

		// The callback is cleared before it runs. It therefore fires once per Show, and a Show
		// called from inside it keeps its new callback.
		OnDoneFunc done = onDone;
		onDone = null;

		menuRoot.Hide(null);

		if (done != null)
			done();
	}
	public void PlayLastSong()
	{
		if (currentSong != null)
			MusicSelector.Instance.PlaySong(_layer, currentSong, _fadeTime);
	}
	public void StopLastSong()
	{
		if (currentSong != null)
			MusicSelector.Instance.StopLayer(_layer, _fadeTime);
	}

	private void Update()
	{
		if (loadingSongs != null)
		{
			// Iterating backwards keeps RemoveAt from skipping the next request. Once the list is
			// empty it is set to null, so later frames skip the check.
			for (int i = loadingSongs.Count - 1; i >= 0; i--)
			{
				ResRequest<MusicSong> req = loadingSongs[i];

				if (req.Update())
				{
					if (req.Index == currIndex)
						UpdateToSong(currIndex);

					loadingSongs.RemoveAt(i);
				}
			}

			if (loadingSongs.Count == 0)
				loadingSongs = null;
		}
	}
}
