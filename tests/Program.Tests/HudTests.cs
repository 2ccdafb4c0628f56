using UnityEngine;
using Xunit;

[Collection("engine")]
public class HudTests
{
	static Entity Creature(string name, float maxHp)
	{
		return GuiWidgetTests.Prefab("""
		{"type": "GameObject", "name": "NAME", "components": [{"type": "Entity"}, {"type": "Killable", "fields": {"_maxHp": MAX}}]}
		""".Replace("NAME", name).Replace("MAX", maxHp.ToString())).GetComponent<Entity>();
	}

	/// <summary>The tile each slot of the meter's mesh shows (0 empty .. 4 full).</summary>
	static int[] Tiles(HealthMeter meter)
	{
		Vector2[] uv = meter.GetComponent<MeshFilter>().mesh.uv;
		int[] tiles = new int[uv.Length / 4];
		for (int i = 0; i < tiles.Length; i++) tiles[i] = Mathf.RoundToInt(uv[i * 4].x * 5);
		return tiles;
	}

	[Fact]
	public void ThePlayersHealthMeterFollowsItsHp()
	{
		TestScene.Fresh();
		GameObject hud = new GameObject("HUD");
		hud.SetActive(false);
		TestScene.Set(hud.AddComponent<EntityHUD>(), "_data", Resources.Load<EntityHUDData>("Hud/Data"));
		hud.SetActive(true);
		GameObject spawnerObj = new GameObject("Spawner");
		spawnerObj.SetActive(false);
		PlayerSpawner spawner = spawnerObj.AddComponent<PlayerSpawner>();
		TestScene.Set(spawner, "_playerPrefab", Creature("Player", 12));
		spawnerObj.SetActive(true);
		Engine.Step();
		Engine.Step();

		HealthMeter meter = Object.FindObjectOfType<HealthMeter>();
		Assert.Equal(new[] { 4, 4, 4 }, Tiles(meter));
		spawner.Player.GetEntityComponent<Killable>().CurrentHp = 5;
		Engine.Step();
		Engine.Step();
		Assert.Equal(new[] { 4, 1, 0 }, Tiles(meter)); // 4 per tile: full, a quarter, empty
	}

	[Fact]
	public void AConnectedMeterFollowsItsEntityUntilStopped()
	{
		TestScene.Fresh();
		GameObject hud = new GameObject("HUD");
		hud.SetActive(false);
		TestScene.Set(hud.AddComponent<EntityHUD>(), "_data", Resources.Load<EntityHUDData>("Hud/Data"));
		hud.SetActive(true);
		Entity boss = EntityFactory.Instance.GetEntity(Creature("Boss", 20), null, Vector3.zero);
		Engine.Step();

		Assert.Null(EntityHUD.GetCurrentHUD().ConnectHealthMeter(boss, "nobody"));
		EntityHUD.HealthMeterTag tag = EntityHUD.GetCurrentHUD().ConnectHealthMeter(boss, "boss");
		Transform bar = Object.FindObjectOfType<HealthMeterBar>().transform.Find("bar");
		Assert.Equal(1f, bar.localScale.x);
		boss.GetEntityComponent<Killable>().CurrentHp = 5;
		Engine.Step();
		Assert.Equal(0.25f, bar.localScale.x, 4);

		tag.Stop();
		Assert.Null(Object.FindObjectOfType<HealthMeterBar>());
		boss.GetEntityComponent<Killable>().CurrentHp = 20;
		Engine.Step();
		Assert.Equal(0.25f, bar.localScale.x, 4);
	}
}
