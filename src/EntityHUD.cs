using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's HUD. Its data (the platform's override, else its own) names the player's health
/// meter and the meters other entities can be shown with; a connected meter follows its entity's
/// HP each frame until it is stopped or the entity goes. The HUD enabled last is the current one.
/// </summary>
public class EntityHUD : MonoBehaviour
{
	[SerializeField]
	private EntityHUDData _data;

	private static EntityHUD currentHUD;

	private List<HealthMeterTag> meters = new List<HealthMeterTag>();
	private HealthMeterTag playerMeter;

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
			ConnectPlayer(spawner.Player);
		else
			PlayerSpawner.RegisterSpawnListener((Entity player, GameObject camera, PlayerController cont) => {
				if (this != null)
					ConnectPlayer(player);
			});
	}

	void OnDestroy()
	{
		foreach (HealthMeterTag tag in meters.ToArray())
			tag.Stop();
	}

	private void ConnectPlayer(Entity player)
	{
		if (playerMeter != null)
			playerMeter.Stop();
		playerMeter = ConnectMeter(player, Data.HealthMeter);
	}

	private HealthMeterTag ConnectMeter(Entity ent, HealthMeterBase prefab)
	{
		if (prefab == null || ent == null)
			return null;
		HealthMeterTag tag = new HealthMeterTag(this, ent, OverlayWindow.GetPooledWindow(prefab));
		meters.Add(tag);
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
	}
}
