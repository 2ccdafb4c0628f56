/*
 * Checks what happens around items: drops spawned from killed enemies, a transformer on the killer
 * that swaps, cancels or forces a drop, drop tables handed out in turn and saved with the entity,
 * state variables, pickup by touch and damage areas. Helpers build item prefabs, tables and
 * enemies in code with serialized fields set by name before the objects wake. Saver tests reuse
 * the folder from TestScene.Fresh and rebuild an entity at the same save path to show what
 * persists.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using static EntityScene;
using static TestScene;

[Collection("engine")]
public class EntityDropTests
{
	/// <summary>An item prefab: a static trigger sphere that adds to a state variable when picked up.</summary>
	internal static Item ItemPrefab(string name, string var, int add)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		// The trigger layer is one the entity body's collider collides with, so a walking entity
		// touches this sphere.
		go.layer = BCScene.TriggerLayer;
		Add<BC_ColliderSphere>(go, "_center", new Vector3(0, 0.5f, 0), "_radius", 0.3f, "_isTrigger", true, "_isStatic", true);
		// Adds _addValue to the toucher's _varName variable; the pickup test sees keys go from 2
		// to 3.
		Add<VarUpdatingItem>(go, "_varName", var, "_addValue", add);
		return go.AddComponent<Item>();
	}

	static DropTable Table(params ItemBase[] items)
	{
		// The order of _items is the order AdvanceDropTable hands them out.
		return TestScene.Asset<DropTable>("Table" + items.Length, "_items", items);
	}

	static Entity Enemy(Vector3 pos, DropTable table)
	{
		// One hit point, so any hit of 1 kills.
		return Make("Enemy", pos, 1, go => Add<EntityDroppable>(go, "_dropTable", table, "_hitPrio", 0));
	}

	static List<Item> Spawned(Item prefab)
	{
		var list = new List<Item>();
		// Copies are found by name prefix, leaving out the prefab itself.
		foreach (Item i in Object.FindObjectsOfType<Item>()) if (i != prefab && i.name.StartsWith(prefab.name)) list.Add(i);
		return list;
	}

	[Fact]
	public void KillingAnEnemySpawnsItsTablesItemAtTheDeathPositionInTheRoom()
	{
		TestScene.Fresh();
		LevelRoom room = Room();
		Item key = ItemPrefab("Key", "keys", 1);
		Entity hero = Make("Hero", Vector3.zero, 3);
		Entity enemy = Enemy(new Vector3(2, 0, 3), Table(key));

		Assert.True(Hit(enemy, 1, hero).died);
		// The drop appears a step after the kill, at the death position and parented to the room.
		Steps(1);
		Item dropped = Assert.Single(Spawned(key));
		Assert.True(dropped.gameObject.activeInHierarchy);
		Assert.Equal(new Vector3(2, 0, 3), dropped.transform.position);
		Assert.Equal(room.transform, dropped.transform.parent);
	}

	/// <summary>
	/// Its flags decide cancel and force; Transform swaps from for to and passes any other item
	/// through.
	/// </summary>
	class Transformer : EntityDropHandler.IDropTransformer
	{
		public bool cancel, force;
		public ItemBase from, to;
		public int Priority { get { return 1; } }
		public bool CancelDrop(EntityDropHandler handler, EntityDroppable droppable) { return cancel; }
		public bool ForceDrop(EntityDropHandler handler, EntityDroppable droppable) { return force; }
		public ItemBase Transform(ItemBase item, EntityDropHandler handler, EntityDroppable droppable) { return item == from ? to : item; }
	}

	[Fact]
	public void ADropTransformerOnTheKillerSwapsCancelsOrForcesTheDrop()
	{
		TestScene.Fresh();
		Room();
		Item key = ItemPrefab("Key", "keys", 1), heart = ItemPrefab("Heart", "hp", 1);
		Entity hero = Make("Hero", Vector3.zero, 3, go => go.AddComponent<EntityDropHandler>());
		var transformer = new Transformer { from = key, to = heart };
		hero.GetEntityComponent<EntityDropHandler>().AddDropTransformer(transformer);

		// The enemy's key drop comes out as a heart.
		Hit(Enemy(new Vector3(1, 0, 0), Table(key)), 1, hero);
		Steps(1);
		Assert.Empty(Spawned(key));
		Assert.Single(Spawned(heart));

		transformer.cancel = true;
		// With cancel set no new heart appears; the one is from before.
		Hit(Enemy(new Vector3(2, 0, 0), Table(key)), 1, hero);
		Steps(1);
		Assert.Single(Spawned(heart));

		// A table starting with an empty slot drops nothing, unless the drop is forced.
		transformer.cancel = false;
		// to = key makes Transform leave keys unchanged, so only the table and force matter below.
		transformer.to = key;
		Hit(Enemy(new Vector3(3, 0, 0), Table(null, key)), 1, hero);
		Steps(1);
		Assert.Empty(Spawned(key));
		transformer.force = true;
		Hit(Enemy(new Vector3(4, 0, 0), Table(null, key)), 1, hero);
		Steps(1);
		Assert.Equal(new Vector3(4, 0, 0), Assert.Single(Spawned(key)).transform.position);
	}

	static Entity Saved(SaverOwner saver)
	{
		// Every entity made here gets the same saver and save path, so a new one reads what an
		// earlier one saved.
		return Make("Player", Vector3.zero, 0, go => TestScene.Set(go.GetComponent<Entity>(), "_saver", saver),
			go => TestScene.Set(go.GetComponent<Entity>(), "_savePath", "/local/player"));
	}

	[Fact]
	public void ADropTableGivesItsItemsInTurnAndItsPositionIsSavedWithTheEntity()
	{
		string dir = TestScene.Fresh();
		Item a = ItemPrefab("A", "x", 1), b = ItemPrefab("B", "x", 1), c = ItemPrefab("C", "x", 1);
		DropTable table = Table(a, b, c);
		SaverOwner saver = Saver(dir);
		Entity first = Saved(saver);
		// Table a, b, c: the first entity draws a then b; after save and load, a new entity at the
		// same path goes on with c, then wraps to a.
		Assert.Equal(a, EntityDroppable.AdvanceDropTable(table, first.DropContext, false));
		Assert.Equal(b, EntityDroppable.AdvanceDropTable(table, first.DropContext, false));
		saver.SaveAll(false);

		saver.LoadAll(true);
		Entity second = Saved(saver);
		Assert.Equal(c, EntityDroppable.AdvanceDropTable(table, second.DropContext, false));
		Assert.Equal(a, EntityDroppable.AdvanceDropTable(table, second.DropContext, false));
	}

	[Fact]
	public void StateVariablesTellTheirListenersAndAreSavedAndRestored()
	{
		string dir = TestScene.Fresh();
		SaverOwner saver = Saver(dir);
		Entity first = Saved(saver);
		var told = new List<string>();
		// Both the direct set and the set through IExprContext reach the listener: 2, then
		// GetValue reads 2 and 3 is set.
		first.LocalEvents.VarSetListener += (e, name, value) => told.Add(name + "=" + value);
		Assert.False(first.HasStateVariable("keys"));
		first.SetStateVariable("keys", 2);
		IExprContext ctx = first;
		ctx.SetValue("keys", ctx.GetValue("keys") + 1);
		Assert.Equal(new[] { "keys=2", "keys=3" }, told);
		first.SaveState();
		// Variables are saved under the entity's path plus "/vars".
		Assert.Equal(3, saver.GetSaver("/local/player/vars").LoadInt("keys"));

		first.SetStateVariable("keys", 7);
		// After deactivating and activating, the variable reads the saved 3, not the unsaved 7.
		first.Deactivate();
		first.Activate();
		Assert.Equal(3, first.GetStateVariable("keys"));
		Assert.True(first.HasStateVariable("keys"));
	}

	[Fact]
	public void ThePlayerTouchingAnItemAppliesItsComponentsAndTheItemGoes()
	{
		TestScene.Fresh();
		Room();
		Item prefab = ItemPrefab("Key", "keys", 1);
		Entity player = Make("Player", Vector3.zero, 3);
		player.SetStateVariable("keys", 2);
		Item item = ItemFactory.Instance.GetItem(prefab, null, new Vector3(2, 0, 0), true);
		var picked = new List<Entity>();
		var gone = new List<Item>();
		item.OnPickedUp += (i, e) => picked.Add(e);
		item.OnDespawn += i => gone.Add(i);

		player.SetMoveDirection(Vector3.right, true);
		// The player walks right into the item at x = 2; after 40 steps it has been picked up once
		// and despawned.
		Steps(40);
		Assert.Equal(3, player.GetStateVariable("keys"));
		Assert.Equal(new[] { player }, picked);
		Assert.Equal(new[] { item }, gone);
		Assert.False(item.gameObject.activeSelf);
		// Further steps add nothing, so the pickup applied only once.
		Steps(10);
		Assert.Equal(3, player.GetStateVariable("keys"));
	}

	[Fact]
	public void ADamageAreaHitsOnEntryThenAtEachInterval()
	{
		TestScene.Fresh();
		Room();
		BC_ColliderAABB area = BCScene.Box("Spikes", new Vector3(2, 0.5f, 0), new Vector3(1, 0.5f, 1), BCScene.TriggerLayer, trigger: true);
		area.gameObject.SetActive(false);
		// _damage of 1 applied every _interval of 0.5 s while inside.
		Add<DamageArea>(area.gameObject, "_damage", Damage(1), "_interval", 0.5f);
		area.gameObject.SetActive(true);
		Entity ent = Make("Walker", Vector3.zero, 10);
		Killable hp = ent.GetEntityComponent<Killable>();

		ent.SetMoveDirection(Vector3.right, true);
		// No hit in the first 6 steps; one on entry by step 20; standing still, later hits land
		// between steps 35 and 45 and between 65 and 75.
		Steps(6);
		Assert.Equal(10f, hp.CurrentHp);
		Steps(14);
		ent.StopMoving();
		Assert.Equal(9f, hp.CurrentHp);
		Steps(15);
		Assert.Equal(9f, hp.CurrentHp);
		Steps(10);
		Assert.Equal(8f, hp.CurrentHp);
		Steps(20);
		Assert.Equal(8f, hp.CurrentHp);
		Steps(10);
		Assert.Equal(7f, hp.CurrentHp);
	}
}
