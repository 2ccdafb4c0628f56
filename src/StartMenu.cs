/*
 * Drives the start screen. When data storage is ready it runs the one-time game setup, then binds
 * the start button and loads the main scene on a press. If storage is not ready, only platform
 * setup runs and a press is remembered. Update then loads the scene once storage reports ready.
 * Static flags keep setup to once per process even if this scene loads again.
 */
using UnityEngine;

public class StartMenu : MonoBehaviour
{
	[SerializeField]
	private GameObject _layout;
	[SerializeField]
	private bool _layoutIsPrefab;
	[SerializeField]
	private string _mainScene;
	[SerializeField]
	private SaverOwner _saver;
	[SerializeField]
	private MappedInput _input;
	[SerializeField]
	private TextLoader _texts;

	private GuiWindow mainWnd;
	private bool waitForIO;
	private bool startClicked;
	private static bool platformsInited;

	private static bool isInited = false;
	private static void InitPlatforms()
	{
		if (!platformsInited)
		{
			platformsInited = true;
			PlatformInfo.Current.Initialize();
		}
	}

	/// <summary>
	/// LoadAll must run before GlobalStorage is read. Stored sound and language settings are
	/// applied only when present, and then platforms, leaderboards and input are started.
	/// </summary>
	public static void InitGame(SaverOwner saverOwner, MappedInput input, TextLoader mainText)
	{
		if (!isInited)
		{
			isInited = true;
			saverOwner.LoadAll(true, null);
			IDataSaver saver = saverOwner.GlobalStorage;

			if (saver.HasLocalSaver("sound"))
			{
				IDataSaver soundSaver = saver.GetLocalSaver("sound");
				SoundPlayer.Instance.Load(soundSaver);
				MusicPlayer.Instance.MusicVolume = soundSaver.LoadFloat("musicVol");
			}

			if (mainText != null && saver.HasLocalSaver("lang"))
			{
				IDataSaver channelSaver = saver.GetLocalSaver("lang");
				mainText.SetLanguage(channelSaver.LoadData("current"));
			}

			InitPlatforms();
			LeaderboardListener.StartBoard();

			if (input != null)
				input.StartInput(saverOwner);
		}
	}

	private void Start()
	{
		DataIOBase io = DataFileIO.GetCurrentIO();

		if (io.IsReady)
			InitGame(_saver, _input, _texts);
		else
		{
			waitForIO = true;
			InitPlatforms();
		}

		GuiBindInData data = new GuiBindInData(null, null);

		data.Content.SetValue("gameLoading", false);
		// Platform data for 'start' may set gameLoading to true. That counts as an earlier press,
		// so the scene loads as soon as storage is ready.
		MainMenu.ApplyUIData(PlatformInfo.Current.GetDataForUI("start"), data.Content);

		if ((bool)data.Content.GetValue("gameLoading"))
			startClicked = true;

		GuiBindData rootData;

		if (_layoutIsPrefab)
			rootData = GuiNode.CreateAndConnect(_layout, data);
		else
			rootData = GuiNode.Connect(_layout, data);

		rootData.GetTrackerEvent<IGuiOnclick>("btnStart").onclick = ClickedStart;

		mainWnd = rootData.GetTracker<GuiWindow>("startRoot");

		mainWnd.Show(null, null);
	}
	private void Update()
	{
		if (waitForIO && startClicked)
		{
			DataIOBase io = DataFileIO.GetCurrentIO();

			if (io.IsReady)
			{
				waitForIO = false;
				Proceed();
			}
		}
	}

	private void Proceed()
	{
		mainWnd.Hide(null);
		Application.LoadLevel(_mainScene);
	}

	private void ClickedStart(object context)
	{
		startClicked = true;

		// While storage is not ready, a press only shows the loading state, and Update finishes
		// the job.
		if (waitForIO)
		{
			GuiContentData content = new GuiContentData();
			content.SetValue("gameLoading", true);
			mainWnd.ApplyContent(content, true);
		}

		if (waitForIO)
			return;

		Proceed();
	}
}
