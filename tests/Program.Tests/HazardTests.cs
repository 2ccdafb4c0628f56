/*
 * Checks deaths caused by the environment. A pit kills a walker that carries pit-mode envirodeath
 * data, and a canceller box of the same mode keeps the pit harmless while the walker stays inside
 * it. An item left on a pit sinks and is deactivated after its countdown. Each test rebuilds the
 * scene, places its hazards as trigger boxes on the trigger layer, runs the engine a set number of
 * steps, then checks the death list or the item. Pit and Fallable both name the mode "pit".
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static EntityScene;
using static TestScene;

[Collection("engine")]
public class HazardTests
{
	/// <summary>A pit: a trigger box on the trigger layer that kills by the "pit" mode.</summary>
	static GameObject Pit(Vector3 pos)
	{
		GameObject go = BCScene.Box("Pit", pos, new Vector3(1, 0.5f, 1), BCScene.TriggerLayer, trigger: true).gameObject;
		Add<EnvirodeathArea>(go, "_deathMode", "pit");
		return go;
	}

	static void Fallable(GameObject go)
	{
		// With damage 1, the first test shows the walker's 3 HP dropping to 2 on the pit death,
		// not to zero.
		var data = new EntityEnvirodeathData.Data { deathMode = "pit", useDefaultData = true, damage = 1 };
		Add<EntityEnvirodeathable>(go, "_data", TestScene.Asset<EntityEnvirodeathData>("Falls", "_modes", new[] { data }));
	}

	[Fact]
	public void AnEntityWhollyInsideAPitDiesOnceByItsMode()
	{
		TestScene.Fresh();
		Room();
		Pit(new Vector3(3, 0.5f, 0));
		Entity ent = Make("Walker", Vector3.zero, 3, Fallable);
		var deaths = new List<Entity>();
		ent.LocalEvents.DeathListener += e => deaths.Add(e);
		Steps(1);

		ent.SetMoveDirection(Vector3.right, true);
		// After 25 steps toward the pit there is still no death; by 45 there is one, and 30
		// further steps add none.
		Steps(25);
		Assert.Empty(deaths);
		Steps(20);
		Assert.Equal(new[] { ent }, deaths);
		Assert.Equal(2f, ent.GetEntityComponent<Killable>().CurrentHp);
		Steps(30);
		Assert.Single(deaths);
	}

	[Fact]
	public void InsideACancellerThePitTakesNobodyAndLeavingItMakesThePitDeadlyAgain()
	{
		TestScene.Fresh();
		Room();
		Pit(new Vector3(0, 0.5f, 0));
		GameObject bridge = BCScene.Box("Bridge", new Vector3(0, 0.5f, 0), new Vector3(1.5f, 0.5f, 0.3f), BCScene.TriggerLayer, trigger: true).gameObject;
		Add<EnvirodeathCanceller>(bridge, "_mode", "pit");
		Entity ent = Make("Walker", new Vector3(-3, 0, 0), 3, Fallable);
		var deaths = new List<Entity>();
		ent.LocalEvents.DeathListener += e => deaths.Add(e);
		Steps(1);

		ent.SetMoveDirection(Vector3.right, true);
		Steps(45);
		Assert.InRange(ent.WorldPosition.x, -0.5f, 0.5f);
		Assert.Empty(deaths);
		// The bridge is only 0.3 deep in z against the pit's 1, so walking forward leaves the
		// canceller while still over the pit, and the walker dies within 12 steps.
		ent.SetMoveDirection(Vector3.forward, true);
		Steps(12);
		Assert.Single(deaths);
	}

	[Fact]
	public void AnItemLeftOnAPitGoesAfterItsCountdownWhileOneBesideItStays()
	{
		TestScene.Fresh();
		Room();
		Pit(new Vector3(3, 0.5f, 0));
		// The sink moves an item 1 down over a _time of 0.5 along a linear curve; the item is seen
		// partway down after 40 steps and inactive after 70.
		var sink = TestScene.Asset<TransformUpdater>("Sink", "_time", 0.5f, "_offset", new Vector3(0, -1, 0), "_moveCurve", AnimationCurve.Linear(0, 0, 1, 1));
		var falls = TestScene.Asset<RoomEnviroDeathData>("ItemFalls", "_modes", new[] { new RoomEnviroDeathData.Data { mode = "pit", transformer = sink } });
		GameObject go = new GameObject("Bomb");
		go.SetActive(false);
		Add<EnvirodeathableItem>(go, "_countdown", 0.5f, "_checkLayer", (LayerMask)(1 << BCScene.TriggerLayer), "_data", falls);
		Item prefab = go.AddComponent<Item>();

		Item onPit = ItemFactory.Instance.GetItem(prefab, null, new Vector3(3, 0, 0), true);
		Item beside = ItemFactory.Instance.GetItem(prefab, null, new Vector3(0, 0, 0), true);
		Steps(20);
		Assert.Equal(0f, onPit.transform.position.y, 3);
		Steps(20);
		Assert.True(onPit.gameObject.activeSelf);
		Assert.InRange(onPit.transform.position.y, -1f, -0.1f);
		Steps(30);
		Assert.False(onPit.gameObject.activeSelf);
		Assert.True(beside.gameObject.activeSelf);
	}
}
