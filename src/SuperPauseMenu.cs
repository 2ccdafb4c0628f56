/*
 * A pause overlay that holds the game paused while its object is active and offers back and quit.
 * Enabling the object shows the first screen and requests a pause. Hide closes the screen,
 * deactivates the object and releases the pause. If the object is destroyed while still open,
 * other than on application quit, the overlay reopens after the next level load.
 */
using UnityEngine;

public class SuperPauseMenu : OverlayWindow
{
	[SerializeField]
	private GameObject _layout;
	[SerializeField]
	private FadeEffectData _fadeEffect;
	[SerializeField]
	private string _quitScene;

	private MenuImpl<SuperPauseMenu> menuImpl;
	private ObjectUpdater.PauseTag pauseTag;
	private bool cleanHide = true;

	public void Hide()
	{
		cleanHide = true;

		menuImpl.Hide();
		gameObject.SetActive(false);

		if (pauseTag != null)
			pauseTag.Release();
	}

	private void Setup()
	{
		GuiBindInData dataDef = new GuiBindInData(null, null);
		GuiBindData mainScreen = GuiNode.Connect(_layout, dataDef);

		menuImpl = new MenuImpl<SuperPauseMenu>(this);
		menuImpl.AddScreen(new MainScreen(this, "pauseRoot", mainScreen));
	}

	protected override void Start()
	{
		base.Start();

		if (menuImpl == null)
			Setup();
	}

	/// <summary>
	/// OnEnable can run before Start, so whichever comes first does the setup.
	/// </summary>
	private void OnEnable()
	{
		if (menuImpl == null)
			Setup();

		menuImpl.Reset();
		menuImpl.ShowFirst();

		pauseTag = ObjectUpdater.Instance.RequestPause(null);
		// The window counts as open until Hide or application quit sets this flag back.
		cleanHide = false;
	}
	protected override void OnDestroy()
	{
		if (!cleanHide)
			LevelLoadListener.RegisterListener(ResurrectWindow);

		if (pauseTag != null)
			pauseTag.Release();

		base.OnDestroy();
	}

	private void OnApplicationQuit()
	{
		cleanHide = true;
	}

	private static void DoResurrect()
	{
		PopupOverlay.ShowOverlay("Menus/SuperPause");
	}

	/// <summary>
	/// When the loaded level has a PlayerSpawner, reopening waits until a player spawns.
	/// </summary>
	private static void ResurrectWindow()
	{
		PlayerSpawner spawner = FindObjectOfType<PlayerSpawner>();

		if (spawner != null)
			PlayerSpawner.RegisterSpawnListener((Entity player, GameObject camera, PlayerController cont) => { DoResurrect(); });
		else
			DoResurrect();
	}

	private class MainScreen : MenuScreen<SuperPauseMenu>
	{
		public MainScreen(SuperPauseMenu owner, string root, GuiBindData data)
			: base(owner, root, data)
		{
			BindClickEvent(data, "pause.back", ClickedBack);
			BindClickEvent(data, "pause.quit", ClickedQuit);
		}

		private void ClickedBack(object ctx)
		{
			Owner.Hide();
		}

		private void DoQuit()
		{
			Owner.Hide();
			Application.LoadLevel(Owner._quitScene);
		}
		/// <summary>
		/// The menu hides at once. The scene changes after the fade completes, or immediately if
		/// there is no fade effect.
		/// </summary>
		private void ClickedQuit(object ctx)
		{
			MenuImpl.Hide();

			if (Owner._fadeEffect != null)
			{
				OverlayFader.StartFade(Owner._fadeEffect, true, () => { DoQuit(); }, null);
			}
			else
				DoQuit();
		}
		private void ClickedWarp(object ctx)
		{
			PlayerRespawner respawner = PlayerRespawner.GetActiveInstance();

			if (respawner != null)
			{
				Owner.Hide();
				respawner.ForceRespawn();
			}
		}
	}
}
