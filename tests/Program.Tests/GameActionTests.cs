/*
 * Runs game actions in a live room: a compound action fired through a touch trigger and an event
 * observer, an explosion, and an item that runs an action when picked up. Actions are components
 * on their own objects, made by Action with their fields set. Results are read from the player's
 * state variables, the generic event listeners, health and the spawned objects.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static EntityScene;
using static TestScene;

[Collection("engine")]
public class GameActionTests
{
	/// <summary>
	/// Adds the action to a new object of that name, with the given field and value pairs set.
	/// </summary>
	static T Action<T>(string name, params object[] fields) where T : GameAction
	{
		return Add<T>(new GameObject(name), fields);
	}

	[Fact]
	public void AnObservedActionFiredByThePlayerSetsItsVariableSendsTheEventAndSpawnsTheObject()
	{
		TestScene.Fresh();
		LevelRoom room = Room();
		// The chest prefab is inactive so it stays out of play; only its spawned copy is checked
		// below.
		GameObject chest = new GameObject("Chest");
		chest.SetActive(false);
		RoomObject chestPrefab = chest.AddComponent<RoomObject>();
		// The compound runs three actions: setting opened to 1 on the entity, sending gong, and
		// spawning the chest.
		GameAction all = Action<GA_Compound>("OpenVault", "_realActions", new GameAction[] {
			Action<GA_SetEntityVariable>("SetOpened", "_var", "opened", "_value", 1),
			Action<GA_SendEvent>("Gong", "_eventName", "gong"),
			Action<GA_SpawnObject>("SpawnChest", "_prefab", chestPrefab) });

		GameObject vault = new GameObject("Vault");
		// The vault is kept inactive while its components and fields are added, and is activated
		// once they are set.
		vault.SetActive(false);
		vault.transform.SetParent(room.transform, false);
		vault.transform.position = new Vector3(-3, 0, 3);
		vault.AddComponent<RoomObject>();
		DummyAction action = vault.AddComponent<DummyAction>();
		Add<GameActionEventObserver>(vault, "_action", action, "_gameAction", all);
		vault.SetActive(true);
		// The plate trigger sits 2 units right of the player, so walking right reaches it;
		// touching it runs the vault's dummy action, which the observer turns into the compound.
		GameObject plate = BCScene.Box("Plate", new Vector3(2, 0.5f, 0), new Vector3(0.5f, 0.5f, 0.5f), BCScene.TriggerLayer, trigger: true).gameObject;
		plate.SetActive(false);
		plate.transform.SetParent(room.transform, true);
		plate.AddComponent<RoomObject>();
		Add<TouchTrigger>(plate, "_targets", new RoomAction[] { action });
		plate.SetActive(true);
		room.Activate();
		Entity player = Make("Player", Vector3.zero, 3);
		var gongs = new List<object>();
		GenericGameEvents.Instance.AddListener("gong", d => gongs.Add(d));
		Steps(1);

		player.SetMoveDirection(Vector3.right, true);
		Steps(20);
		// The variable lands on the player who walked into the plate, the gong carries that
		// player, and the chest appears at the vault's position inside the same room.
		Assert.Equal(1, player.GetStateVariable("opened"));
		Assert.Equal(new object[] { player }, gongs);
		RoomObject spawned = System.Array.Find(Object.FindObjectsOfType<RoomObject>(), o => o != chestPrefab && o.name.StartsWith("Chest"));
		Assert.Equal(new Vector3(-3, 0, 3), spawned.transform.position);
		Assert.Same(room, spawned.Room);
		// Twenty more steps send no second gong.
		Steps(20);
		Assert.Single(gongs);
	}

	[Fact]
	public void AnExplosionActionHitsWhatIsInItsRadiusButItsOwner()
	{
		TestScene.Fresh();
		Room();
		Entity bomber = Make("Bomber", Vector3.zero, 3);
		Entity near = Make("Near", new Vector3(1, 0, 0), 3);
		Entity far = Make("Far", new Vector3(5, 0, 0), 3);
		var blast = TestScene.Asset<Explosion>("Blast", "_radius", 2f, "_damage", Damage(1));
		// The blast traces only the body layer.
		GameAction explode = Action<GA_Explode>("Explode", "_explosionData", blast, "_traceLayer", (LayerMask)(1 << BCScene.BodyLayer));
		Steps(1);

		// A blast of radius 2 at the origin, owned by the bomber: near, 1 unit away, loses 1 hp,
		// far at 5 is out of reach, and the owner is spared.
		explode.Execute(new GameAction.ActionData(new Vector3(0, 0.5f, 0), 1, null, bomber));
		Assert.Equal(3f, bomber.GetEntityComponent<Killable>().CurrentHp);
		Assert.Equal(2f, near.GetEntityComponent<Killable>().CurrentHp);
		Assert.Equal(3f, far.GetEntityComponent<Killable>().CurrentHp);
	}

	[Fact]
	public void AGameActionItemActsForThePlayerWhoPicksItUp()
	{
		TestScene.Fresh();
		Room();
		GameObject go = new GameObject("Potion");
		go.SetActive(false);
		go.layer = BCScene.TriggerLayer;
		Add<BC_ColliderSphere>(go, "_center", new Vector3(0, 0.5f, 0), "_radius", 0.3f, "_isTrigger", true, "_isStatic", true);
		Add<GameActionItem>(go, "_action", Action<GA_SetEntityVariable>("Drink", "_var", "drunk", "_value", 4));
		Item prefab = go.AddComponent<Item>();
		Entity player = Make("Player", Vector3.zero, 3);
		// The factory places the potion 2 units right of the player; walking for 40 steps picks it
		// up, and the action runs for the player, setting drunk to 4.
		ItemFactory.Instance.GetItem(prefab, null, new Vector3(2, 0, 0), true);

		player.SetMoveDirection(Vector3.right, true);
		Steps(40);
		Assert.Equal(4, player.GetStateVariable("drunk"));
	}
}
