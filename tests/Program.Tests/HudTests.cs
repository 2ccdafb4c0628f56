/*
 * Drives the entity HUD. It covers a health meter made of tiles, counters and icons that appear
 * with the player's variables and saved flags, and item pickup messages whose show mode decides
 * whether they appear. It also covers hotkey buttons and health bars connected to other entities.
 * Hud builds the HUD from its data and the game's main input asset, and Player spawns a player
 * through a PlayerSpawner under an overlay camera, where the HUD's windows are then found by name.
 * Most changes are followed by an engine step before their display is checked.
 */
using static TestScene;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class HudTests
{
	static Entity Creature(string name, float maxHp)
	{
		// Fills a JSON prefab template: NAME becomes the object's name and MAX becomes the
		// Killable's _maxHp.
		return GuiWidgetTests.Prefab("""
		{"type": "GameObject", "name": "NAME", "components": [{"type": "Entity"}, {"type": "Killable", "fields": {"_maxHp": MAX}}]}
		""".Replace("NAME", name).Replace("MAX", maxHp.ToString())).GetComponent<Entity>();
	}

	/// <summary>The tile each slot of the meter's mesh shows (0 empty .. 4 full).</summary>
	static int[] Tiles(HealthMeter meter)
	{
		Vector2[] uv = meter.GetComponent<MeshFilter>().mesh.uv;
		// Each slot is a quad of four UVs; the u of its first corner, times 5 and rounded, gives
		// the tile, so a u of 0.8 reads as 4.
		int[] tiles = new int[uv.Length / 4];
		for (int i = 0; i < tiles.Length; i++) tiles[i] = Mathf.RoundToInt(uv[i * 4].x * 5);
		return tiles;
	}

	static void Hud(EntityHUDData data)
	{
		GameObject hud = new GameObject("HUD");
		// Kept inactive until _data and _input are set, so the HUD wakes with both.
		hud.SetActive(false);
		EntityHUD h = hud.AddComponent<EntityHUD>();
		TestScene.Set(h, "_data", data);
		TestScene.Set(h, "_input", Resources.Load<MappedInput>("Input/Main"));
		hud.SetActive(true);
	}

	/// <summary>The player spawned with its controller (X attacks), the HUD's windows on the overlay camera.</summary>
	static Entity Player(float maxHp)
	{
		GameObject cam = new GameObject("OverlayCamera");
		cam.AddComponent<Camera>().orthographicSize = 5f;
		GameObject spawnerObj = new GameObject("Spawner");
		spawnerObj.SetActive(false);
		PlayerSpawner spawner = spawnerObj.AddComponent<PlayerSpawner>();
		TestScene.Set(spawner, "_playerPrefab", Creature("Player", maxHp));
		TestScene.Set(spawner, "_controllerPrefab", Resources.Load<PlayerController>("Player/Controller"));
		spawnerObj.SetActive(true);
		Engine.Step();
		Engine.Step();
		return spawner.Player;
	}

	static T Window<T>(string name) where T : Component
	{
		// Searches inactive children too, since the windows start hidden.
		foreach (T w in GameObject.Find("OverlayCamera").GetComponentsInChildren<T>(true)) if (w.name == name) return w;
		return null;
	}

	static ItemId Id(string name, ItemId.ShowMode mode, string tag = null)
	{
		return TestScene.Asset<ItemId>(name, "_itemGetString", "item.key", "_showMode", mode, "_showTag", tag);
	}

	/// <summary>Picks up an item with that id (it adds a key) and tells whether its message shows.</summary>
	static bool PickUpShows(Entity player, ItemId id)
	{
		// Hiding any earlier message boxes first makes the final lookup answer for this pickup
		// alone.
		foreach (ItemMessageBox b in Object.FindObjectsOfType<ItemMessageBox>()) b.Hide();
		GameObject go = new GameObject(id.name);
		go.SetActive(false);
		TestScene.Set(go.AddComponent<VarUpdatingItem>(), "_varName", "keys");
		TestScene.Set(go.GetComponent<VarUpdatingItem>(), "_addValue", 1);
		TestScene.Set(go.AddComponent<Item>(), "_itemId", id);
		ItemFactory.Instance.GetItem(go.GetComponent<Item>(), null, Vector3.zero, false).PickUp(player, false);
		return Object.FindObjectOfType<ItemMessageBox>() != null;
	}

	[Fact]
	public void TheHudShowsThePlayersStateAndHidesWhileItsVariableIsSet()
	{
		TestScene.Fresh();
		Hud(Resources.Load<EntityHUDData>("Hud/Data"));
		Entity player = Player(12);

		HealthMeter meter = Window<HealthMeter>("HealthMeter");
		// 12 HP at 4 per tile fills all three tiles.
		Assert.Equal(new[] { 4, 4, 4 }, Tiles(meter));
		player.GetEntityComponent<Killable>().CurrentHp = 5;
		Engine.Step();
		Engine.Step();
		Assert.Equal(new[] { 4, 1, 0 }, Tiles(meter)); // 4 per tile: full, a quarter, empty

		CounterOverlay keys = Window<CounterOverlay>("KeyCounter");
		WeaponIconOverlay sword = Window<WeaponIconOverlay>("SwordIcon");
		OverlayWindow map = Window<OverlayWindow>("MapIcon");
		Assert.False(keys.gameObject.activeSelf || sword.gameObject.activeSelf || map.gameObject.activeSelf);

		Assert.True(PickUpShows(player, Id("Key", ItemId.ShowMode.Once)));
		Assert.Equal("You got a key!", Object.FindObjectOfType<ItemMessageBox>().GetComponent<TextMesh>().text);
		Assert.True(keys.gameObject.activeSelf);
		// The pickup's _addValue of 1 on "keys" is what the counter now shows.
		Assert.Equal("1", keys.GetComponentInChildren<BetterTextMesh>().Text);
		player.SetStateVariable("sword", 2);
		Assert.Equal("Sword2", sword.transform.Find("icon").GetComponent<Renderer>().material.mainTexture.name);
		Assert.Equal("X", sword.transform.Find("key/text").GetComponent<TextMesh>().text); // the key of "attack"
		// The map icon follows a saved flag rather than a state variable, and it appears one step
		// after the flag is set.
		Resources.Load<SaverOwner>("Saves/Main").GetSaver("/local/player").SaveBool("hasMap", true);
		Engine.Step();
		Assert.True(map.gameObject.activeSelf);

		player.SetStateVariable("hideHud", 1);
		player.SetStateVariable("keys", 4);
		Engine.Step();
		Assert.False(meter.gameObject.activeSelf || keys.gameObject.activeSelf || sword.gameObject.activeSelf || map.gameObject.activeSelf);
		player.SetStateVariable("hideHud", 0);
		Engine.Step();
		Assert.True(meter.gameObject.activeSelf && keys.gameObject.activeSelf && sword.gameObject.activeSelf && map.gameObject.activeSelf);
		Assert.Equal("4", keys.GetComponentInChildren<BetterTextMesh>().Text); // set while hidden
	}

	[Fact]
	public void AnItemsMessageShowsAsItsIdSaysAndATagOnlyOnce()
	{
		TestScene.Fresh();
		GameObject level = new GameObject("Level");
		TestScene.Set(level.AddComponent<LevelData>(), "_levelName", "Cave");
		level.AddComponent<LevelRoot>();
		Hud(Resources.Load<EntityHUDData>("Hud/Data"));
		Entity player = Player(12);
		SaverOwner saver = Resources.Load<SaverOwner>("Saves/Main");

		ItemId heart = Id("Heart", ItemId.ShowMode.Normal);
		Assert.True(PickUpShows(player, heart));
		// 21 steps of 0.1 run 2.1 in all, which is past the message's show time.
		for (int i = 0; i < 21; i++) Engine.Step(0.1f);
		Assert.Null(Object.FindObjectOfType<ItemMessageBox>()); // hidden after its show time
		Assert.True(PickUpShows(player, heart));
		Assert.False(PickUpShows(player, Id("Rock", ItemId.ShowMode.Never)));

		Assert.True(PickUpShows(player, Id("Key", ItemId.ShowMode.Once)));
		// BigKey's tag is "Key", which was already shown, so its message stays hidden; the flag is
		// kept in the player's shownItems.
		Assert.False(PickUpShows(player, Id("BigKey", ItemId.ShowMode.Once, "Key")));
		Assert.True(saver.GetSaver("/local/player/shownItems").LoadBool("Key"));

		Assert.True(PickUpShows(player, Id("Map", ItemId.ShowMode.OncePerLevel)));
		Assert.False(PickUpShows(player, Id("Map", ItemId.ShowMode.OncePerLevel)));
		// OncePerLevel records the item under the current level's name, Cave, and not in the
		// player's list.
		Assert.True(saver.GetSaver("/local/levels/Cave/shownItems").LoadBool("Map"));
		Assert.False(saver.GetSaver("/local/player/shownItems").LoadBool("Map"));
	}

	[Fact]
	public void AHotkeyRunsItsButtonsActionTogglingOrNotButNotWhileTheHudIsHidden()
	{
		TestScene.Fresh();
		EntityHUDData data = Resources.Load<EntityHUDData>("Hud/Data");
		EntityHUDData.Button lamp = data.GetButtons()[0]; // L sets the player's "lamp"
		TestScene.Set(data, "_buttons", new[] { lamp, new EntityHUDData.Button {
			hotkey = Resources.Load<InputButton>("Input/Cancel"), buttonPrefab = lamp.buttonPrefab, buttonAction = lamp.buttonAction, toggle = false } });
		Hud(data);
		Entity player = Player(12);

		Assert.Equal(2, System.Array.FindAll(Object.FindObjectsOfType<OverlayWindow>(), w => w.name == "LampButton").Length);
		List<int> lamps = new List<int>();
		foreach (KeyCode key in new[] { KeyCode.L, KeyCode.L, KeyCode.Escape, KeyCode.Escape })
		{
			Press(key);
			lamps.Add(player.GetStateVariable("lamp"));
		}
		// L turns the lamp on and then off; Escape does not toggle and sets it to 1 each time.
		Assert.Equal(new[] { 1, 0, 1, 1 }, lamps);

		player.SetStateVariable("hideHud", 1);
		Press(KeyCode.L);
		Assert.Equal(1, player.GetStateVariable("lamp"));
		// With hideHud set, the hotkey does nothing and both lamp buttons are gone.
		Assert.Empty(System.Array.FindAll(Object.FindObjectsOfType<OverlayWindow>(), w => w.name == "LampButton"));
	}

	[Fact]
	public void AConnectedMeterFollowsItsEntityUntilStopped()
	{
		TestScene.Fresh();
		Hud(Resources.Load<EntityHUDData>("Hud/Data"));
		Entity boss = EntityFactory.Instance.GetEntity(Creature("Boss", 20), null, Vector3.zero);
		Engine.Step();

		// An unknown meter name gives null rather than a tag.
		Assert.Null(EntityHUD.GetCurrentHUD().ConnectHealthMeter(boss, "nobody"));
		EntityHUD.HealthMeterTag tag = EntityHUD.GetCurrentHUD().ConnectHealthMeter(boss, "boss");
		Transform bar = Object.FindObjectOfType<HealthMeterBar>().transform.Find("bar");
		Assert.Equal(1f, bar.localScale.x);
		boss.GetEntityComponent<Killable>().CurrentHp = 5;
		Engine.Step();
		// 5 of 20 HP scales the bar to 0.25.
		Assert.Equal(0.25f, bar.localScale.x, 4);

		tag.Stop();
		Assert.Null(Object.FindObjectOfType<HealthMeterBar>());
		boss.GetEntityComponent<Killable>().CurrentHp = 20;
		Engine.Step();
		// After Stop the bar is removed, and the kept transform no longer follows the boss's HP.
		Assert.Equal(0.25f, bar.localScale.x, 4);
	}
}
