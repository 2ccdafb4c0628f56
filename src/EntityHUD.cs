using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's HUD. Its data (the platform's override, else its own) names what it shows for the
/// player: the health meter, a counter per state variable, a weapon icon per variable and action
/// (showing the key of the action), buttons whose hotkeys run their actions, windows shown while a
/// saved value is set, and the message of each item the player picks up (once per item where the
/// item says so). All of it hides while the player's hide variable is set. Meters for other
/// entities can be connected by id; a connected meter follows its entity's HP each frame until it
/// is stopped or the entity goes. The HUD enabled last is the current one.
/// </summary>
public class EntityHUD : MonoBehaviour
{
	[SerializeField]
	private EntityHUDData _data;
	[SerializeField]
	private MappedInput _input;

	private static EntityHUD currentHUD;

	private List<HealthMeterTag> meters = new List<HealthMeterTag>();
	private HealthMeterTag playerMeter;

	private Entity player;
	private bool hidden;
	private List<VarWindow> varWindows = new List<VarWindow>();
	private List<ButtonWindow> buttons = new List<ButtonWindow>();
	private List<SaveVarWindow> saveVarWindows = new List<SaveVarWindow>();
	private ItemMessageBox itemBox;

	/// <summary>
	/// A counter or weapon icon showing a state variable of the player.
	/// </summary>
	private class VarWindow
	{
		public string varName;
		public OverlayWindow window;
	}

	private class ButtonWindow
	{
		public EntityHUDData.Button data;
		public OverlayWindow window;
		public bool on;
	}

	private class SaveVarWindow
	{
		public string varPath;
		public OverlayWindow window;
	}

	/// <summary>
	/// A health meter shown for an entity; Stop hides it and ends the following.
	/// </summary>
	public class HealthMeterTag
	{
		private EntityHUD owner;
		private Entity entity;
		private Killable killable;
		private HealthMeterBase meter;
		private float maxHp = -1;
		private float hp = -1;

		public HealthMeterTag(EntityHUD owner, Entity entity, HealthMeterBase meter)
		{
			this.owner = owner;
			this.entity = entity;
			this.meter = meter;
			killable = entity.GetEntityComponent<Killable>();
			Update(true);
		}

		public bool Update(bool instant)
		{
			if (entity == null || killable == null || meter == null)
				return false;
			if (killable.MaxHp != maxHp)
			{
				maxHp = killable.MaxHp;
				meter.SetMaxHealth(maxHp, instant);
			}
			if (killable.CurrentHp != hp)
			{
				hp = killable.CurrentHp;
				meter.SetHealth(hp, instant);
			}
			return true;
		}

		public void Show(bool show)
		{
			if (meter != null)
				meter.gameObject.SetActive(show);
		}

		public void Stop()
		{
			if (owner != null)
			{
				owner.meters.Remove(this);
				owner = null;
			}
			if (meter != null)
				meter.gameObject.SetActive(false);
			meter = null;
			entity = null;
		}
	}

	public static EntityHUD GetCurrentHUD()
	{
		return currentHUD;
	}

	private EntityHUDData Data
	{
		get
		{
			EntityHUDData data = PlatformInfo.Current.StandardHUDOverride;
			return data != null ? data : _data;
		}
	}

	void OnEnable()
	{
		currentHUD = this;
	}

	void OnDisable()
	{
		if (currentHUD == this)
			currentHUD = null;
	}

	void Start()
	{
		PlayerSpawner spawner = FindObjectOfType<PlayerSpawner>();
		if (spawner != null && spawner.Player != null)
			ConnectPlayer(spawner.Player, FindObjectOfType<PlayerController>());
		else
			PlayerSpawner.RegisterSpawnListener((Entity player, GameObject camera, PlayerController cont) => {
				if (this != null)
					ConnectPlayer(player, cont);
			});
	}

	void OnDestroy()
	{
		DisconnectPlayer();
		foreach (HealthMeterTag tag in meters.ToArray())
			tag.Stop();
	}

	private void ConnectPlayer(Entity ent, PlayerController cont)
	{
		DisconnectPlayer();
		player = ent;
		EntityHUDData data = Data;
		playerMeter = ConnectMeter(ent, data.HealthMeter);
		foreach (EntityHUDData.VarConnection c in data.GetVarConnects())
			varWindows.Add(new VarWindow { varName = c.varName, window = OverlayWindow.GetPooledWindow(c.hudPrefab) });
		foreach (EntityHUDData.WeaponConnection c in data.GetWeaponConnects())
		{
			WeaponIconOverlay icon = OverlayWindow.GetPooledWindow(c.hudPrefab);
			InputButton key = cont != null ? cont.GetActionButton(c.actionName) : null;
			if (key != null)
				icon.SetKey(key);
			varWindows.Add(new VarWindow { varName = c.varName, window = icon });
		}
		foreach (EntityHUDData.Button b in data.GetButtons())
			buttons.Add(new ButtonWindow { data = b, window = OverlayWindow.GetPooledWindow(b.buttonPrefab) });
		foreach (EntityHUDData.SaveVarConnection c in data.GetSaveVarToggables())
			saveVarWindows.Add(new SaveVarWindow { varPath = c.varPath, window = OverlayWindow.GetPooledWindow(c.hudPrefab) });
		ent.LocalEvents.VarSetListener += VarSet;
		ent.LocalEvents.ItemGetListener += ItemGot;
		Show(ent.GetStateVariable(data.HideHUDVar) == 0);
	}

	/// <summary>
	/// Lets the windows of the player's parts go back to their pools.
	/// </summary>
	private void DisconnectPlayer()
	{
		if (player != null)
		{
			player.LocalEvents.VarSetListener -= VarSet;
			player.LocalEvents.ItemGetListener -= ItemGot;
		}
		player = null;
		if (playerMeter != null)
			playerMeter.Stop();
		playerMeter = null;
		foreach (VarWindow v in varWindows)
			Release(v.window);
		foreach (ButtonWindow b in buttons)
			Release(b.window);
		foreach (SaveVarWindow v in saveVarWindows)
			Release(v.window);
		varWindows.Clear();
		buttons.Clear();
		saveVarWindows.Clear();
	}

	private static void Release(OverlayWindow window)
	{
		if (window != null)
			window.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows or hides the whole HUD. Shown again, each counter and icon shows its variable as it is
	/// now; a save-var window shows only while its value is set.
	/// </summary>
	private void Show(bool show)
	{
		hidden = !show;
		foreach (HealthMeterTag tag in meters)
			tag.Show(show);
		foreach (VarWindow v in varWindows)
		{
			if (show)
				((ICounterOverlay)v.window).SetValue(player.GetStateVariable(v.varName));
			else
				v.window.gameObject.SetActive(false);
		}
		foreach (ButtonWindow b in buttons)
			b.window.gameObject.SetActive(show);
		UpdateSaveVars();
	}

	private void VarSet(Entity ent, string name, int value)
	{
		if (name == Data.HideHUDVar)
		{
			Show(value == 0);
			return;
		}
		if (hidden)
			return;
		foreach (VarWindow v in varWindows)
		{
			if (v.varName == name)
				((ICounterOverlay)v.window).SetValue(value);
		}
	}

	/// <summary>
	/// Shows the item's message in the item box, unless its id shows none or, for one shown once
	/// (ever, or per level), its tag is recorded as shown.
	/// </summary>
	private void ItemGot(Entity ent, Item item)
	{
		ItemId id = item.ItemId;
		EntityHUDData data = Data;
		if (id == null || id.ItemGetMode == ItemId.ShowMode.Never || data.GetItemBox == null)
			return;
		IDataSaver shown = null;
		if (id.ItemGetMode == ItemId.ShowMode.Once)
		{
			shown = data.StandardSaver.GetSaver(data.ShownItemsPath);
		}
		else if (id.ItemGetMode == ItemId.ShowMode.OncePerLevel)
		{
			string dir, leaf;
			SaverOwner.SplitPathAndName(data.ShownItemsPath, out dir, out leaf);
			shown = data.StandardSaver.LevelStorage.GetLocalSaver(leaf);
		}
		if (shown != null)
		{
			if (shown.LoadBool(id.ItemGetTag))
				return;
			shown.SaveBool(id.ItemGetTag, true);
		}
		if (itemBox == null)
			itemBox = OverlayWindow.GetPooledWindow(data.GetItemBox);
		itemBox.Show(ent, id.ItemGetString);
	}

	private void UpdateSaveVars()
	{
		foreach (SaveVarWindow v in saveVarWindows)
		{
			bool show = !hidden && IsSaved(v.varPath);
			if (v.window.gameObject.activeSelf != show)
				v.window.gameObject.SetActive(show);
		}
	}

	private bool IsSaved(string path)
	{
		string name;
		IDataSaver saver = Data.StandardSaver.GetSaverAndName(path, out name, true);
		return saver != null && saver.LoadBool(name);
	}

	private HealthMeterTag ConnectMeter(Entity ent, HealthMeterBase prefab)
	{
		if (prefab == null || ent == null)
			return null;
		HealthMeterTag tag = new HealthMeterTag(this, ent, OverlayWindow.GetPooledWindow(prefab));
		meters.Add(tag);
		if (hidden)
			tag.Show(false);
		return tag;
	}

	/// <summary>
	/// Shows the meter the data gives for the id, following the entity; null when the data has
	/// no meter of that id.
	/// </summary>
	public HealthMeterTag ConnectHealthMeter(Entity ent, string meterId)
	{
		return ConnectMeter(ent, Data.GetHealthMeterForId(meterId));
	}

	void Update()
	{
		foreach (HealthMeterTag tag in meters.ToArray())
		{
			if (!tag.Update(false))
				tag.Stop();
		}
		UpdateSaveVars();
		if (hidden || player == null || _input == null)
			return;
		foreach (ButtonWindow b in buttons)
		{
			if (_input.IsDown(b.data.hotkey))
			{
				b.on = b.data.toggle ? !b.on : true;
				b.data.buttonAction.Do(player, b.on);
			}
		}
	}
}
