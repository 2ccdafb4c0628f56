/*
 * Builds status assets and checks how they act on an entity. A status's prefab is a GameObject
 * that gets its status components from the action parts, with StatusObject added last. The
 * StatusType asset wraps that object together with its override and cancel lists. Statuses are
 * added through an entity's EntityStatusable, and their effect is read back from the move-speed
 * multiplier in LocalMods. The same multiplier also shows what EntityEquipper puts on through
 * EntityEquipable as a state variable changes.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static EntityScene;
using static TestScene;

[Collection("engine")]
public class StatusTests
{
	/// <summary>A status object as its prefab holds it: the given status components on one object.</summary>
	static StatusObject Object(string name, params System.Action<GameObject>[] parts)
	{
		// Each part adds its own status component before StatusObject is added. So the returned
		// StatusObject sits on an object that already carries the status's effects.
		GameObject go = new GameObject(name);
		foreach (var part in parts) part(go);
		return go.AddComponent<StatusObject>();
	}

	static StatusType Type(string name, StatusObject data, StatusType[] overrides = null, StatusType[] cancels = null)
	{
		// A null override or cancel list becomes an empty array, so the asset's lists are never
		// null.
		return TestScene.Asset<StatusType>(name, "_data", data, "_overrides", overrides ?? new StatusType[0], "_cancels", cancels ?? new StatusType[0]);
	}

	/// <summary>
	/// Returns an action rather than adding the component at once. Object can then apply several
	/// such parts to one GameObject in the order they are given.
	/// </summary>
	static System.Action<GameObject> Speed(float mul)
	{
		return go => Add<MoveSpeedStatus>(go, "_multiplier", mul);
	}

	static System.Action<GameObject> Timed(float time)
	{
		return go => Add<TimedStatus>(go, "_time", time);
	}

	[Fact]
	public void ATimedSlowHalvesTheWalkUntilItRunsOut()
	{
		TestScene.Fresh();
		Room();
		Entity ent = Make("Walker", Vector3.zero, 0, go => go.AddComponent<EntityStatusable>());
		StatusType slow = Type("Slow", Object("SlowStatus", Speed(0.5f), Timed(1f)));
		// One frame runs before the status is added, so the entity is set up in the room when the
		// slow starts.
		Steps(1);

		Assert.NotNull(ent.GetEntityComponent<EntityStatusable>().AddStatusType(slow));
		// The multiplier reads 0.5 straight after the add, with no frame run in between.
		Assert.Equal(0.5f, ent.LocalMods.MoveSpeedMultiplier);
		ent.SetMoveDirection(Vector3.right, true);
		Steps(30);
		Assert.InRange(ent.WorldPosition.x, 0.9f, 1.1f);
		Steps(35);
		// After 35 more frames the TimedStatus has ended, and the multiplier is back to 1.
		Assert.Equal(1f, ent.LocalMods.MoveSpeedMultiplier);
		float x = ent.WorldPosition.x;
		Steps(30);
		Assert.InRange(ent.WorldPosition.x - x, 1.9f, 2.1f);
	}

	[Fact]
	public void AnImmunityPreventsAStatusUntilItIsClearedAndOverridesAndCancelsReplaceOrEndOthers()
	{
		TestScene.Fresh();
		Entity ent = Make("Target", Vector3.zero, 0, go => go.AddComponent<EntityStatusable>());
		EntityStatusable statusable = ent.GetEntityComponent<EntityStatusable>();
		StatusType slow = Type("Slow", Object("SlowStatus", Speed(0.5f), Timed(1f)));
		var immunityData = new StatusPreventStatus.Data { status = slow, immuneChance = 1f };
		// With immuneChance 1 the prevention always applies, so the next AddStatusType of slow is
		// refused.
		StatusType immune = Type("Immune", Object("ImmuneStatus", go => Add<StatusPreventStatus>(go, "_data", new[] { immunityData })));
		StatusType haste = Type("Haste", Object("HasteStatus", Speed(2f)), new[] { slow });
		StatusType cure = Type("Cure", Object("CureStatus", Speed(3f)), null, new[] { slow });

		statusable.AddStatusType(immune);
		// A prevented status gives null and leaves the multiplier at 1.
		Assert.Null(statusable.AddStatusType(slow));
		Assert.Equal(1f, ent.LocalMods.MoveSpeedMultiplier);
		statusable.ClearStatus(immune);
		Assert.NotNull(statusable.AddStatusType(slow));
		Assert.Equal(0.5f, ent.LocalMods.MoveSpeedMultiplier);
		// Adding slow again while it is already on still returns a status, but the multiplier
		// stays 0.5 instead of 0.25.
		Assert.NotNull(statusable.AddStatusType(slow));
		Assert.Equal(0.5f, ent.LocalMods.MoveSpeedMultiplier);

		statusable.AddStatusType(haste);
		// Haste lists slow in its overrides, so the result is 2 rather than 2 × 0.5 = 1: slow was
		// taken off.
		Assert.Equal(2f, ent.LocalMods.MoveSpeedMultiplier);
		statusable.ClearStatus(haste);
		statusable.AddStatusType(slow);
		// Cure lists slow in its cancels. Adding cure returns null, and the multiplier goes back
		// to 1 rather than 3 or 1.5, so slow ended and cure itself did not stay on.
		Assert.Null(statusable.AddStatusType(cure));
		Assert.Equal(1f, ent.LocalMods.MoveSpeedMultiplier);
	}

	/// <summary>
	/// Each time it is asked, it appends its priority to the shared list, which records the order
	/// of the questions.
	/// </summary>
	class Affector : EntityStatusable.IStatusAffector
	{
		public int prio;
		public bool prevent;
		public List<int> asked;
		public int Priority { get { return prio; } }
		public bool PreventStatus(StatusType type) { asked.Add(prio); return prevent; }
	}

	[Fact]
	public void AffectorsAreAskedFromTheHighestPriorityAndTheFirstThatPreventsDecides()
	{
		TestScene.Fresh();
		Entity ent = Make("Target", Vector3.zero, 0, go => go.AddComponent<EntityStatusable>());
		EntityStatusable statusable = ent.GetEntityComponent<EntityStatusable>();
		StatusType slow = Type("Slow", Object("SlowStatus", Speed(0.5f)));
		var asked = new List<int>();
		var low = new Affector { prio = 1, asked = asked };
		var high = new Affector { prio = 5, prevent = true, asked = asked };
		statusable.RegisterAffector(low);
		statusable.RegisterAffector(high);

		Assert.Null(statusable.AddStatusType(slow));
		// Only 5 was recorded: the priority-5 affector was asked first, and its refusal ended the
		// lookup before priority 1 was asked.
		Assert.Equal(new[] { 5 }, asked);
		statusable.UnregisterAffector(high);
		Assert.NotNull(statusable.AddStatusType(slow));
		// Once the high one is unregistered, the low one is asked, does not prevent, and the
		// status goes on.
		Assert.Equal(new[] { 5, 1 }, asked);
	}

	static EquipType Equip(string name, string tag, float speed)
	{
		// An equip asset carrying a tag and a status object whose speed part sets the move
		// multiplier.
		return TestScene.Asset<EquipType>(name, "_tag", tag, "_data", Object(name + "Status", Speed(speed)));
	}

	[Fact]
	public void TheEquipperPutsOnTheItemItsVariableMapsTakingOffTheOneWithTheSameTag()
	{
		TestScene.Fresh();
		EquipType boots = Equip("Boots", "feet", 2f);
		EquipType clogs = Equip("Clogs", "feet", 0.5f);
		// The variable "feet" maps value 1 to boots and value 2 to clogs; no other value has a
		// mapping.
		var data = TestScene.Asset<EntityEquipperData>("Equips", "_data", new[] { new EntityEquipperData.Data {
			varName = "feet", results = new[] {
				new EntityEquipperData.VarData { value = 1, result = boots },
				new EntityEquipperData.VarData { value = 2, result = clogs } } } });
		Entity ent = Make("Hero", Vector3.zero, 0, go => Add<EntityEquipper>(go, "_data", data));
		EntityEquipable equipable = ent.GetEntityComponent<EntityEquipable>();

		ent.SetStateVariable("feet", 1);
		Assert.True(equipable.HasEquip(boots));
		Assert.Equal(2f, ent.LocalMods.MoveSpeedMultiplier);
		ent.SetStateVariable("feet", 2);
		Assert.True(equipable.HasEquip(clogs));
		// Boots and clogs share the tag "feet", so putting on clogs took boots off.
		Assert.False(equipable.HasEquip(boots));
		Assert.Equal(0.5f, ent.LocalMods.MoveSpeedMultiplier);
		ent.SetStateVariable("feet", 0);
		// Value 0 has no mapping, so nothing is left under the "feet" tag and the multiplier
		// returns to 1.
		Assert.False(equipable.HasEquip("feet"));
		Assert.Equal(1f, ent.LocalMods.MoveSpeedMultiplier);
	}
}
