/*
 * Tests teleporting. TeleportTarget objects are found by their name tag, and TeleportArea trigger
 * boxes name the target they send to. Both are built inactive, have their serialized fields set,
 * and are then activated, so they wake with those values in place. The tests walk a player into an
 * area and check where it lands, which effects play and what the listeners hear. They also check
 * that a blocked or missing target keeps the player where it is, that a TeleportEnableTrigger
 * follows whether the area can teleport, and that a projectile passes through a portal.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static EntityScene;
using static TestScene;

[Collection("engine")]
public class TeleportTests
{
	/// <summary>
	/// Records each target it is told about and returns false from GetTeleportVector.
	/// </summary>
	class Listener : Teleportable.IListener
	{
		public List<Vector3> heard = new List<Vector3>();
		public void Teleported(Teleporting.Data data) { heard.Add(data.target); }
		public bool GetTeleportVector(ref Vector3 dir) { return false; }
	}

	static TeleportTarget Target(string name, Vector3 pos, params object[] fields)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.transform.position = pos;
		TeleportTarget target = Add<TeleportTarget>(go, "_nameTag", name);
		// Extra fields come as name, value pairs. The loop's i + 1 bound skips a trailing name
		// that has no value.
		for (int i = 0; i + 1 < fields.Length; i += 2) TestScene.Set(target, (string)fields[i], fields[i + 1]);
		go.SetActive(true);
		return target;
	}

	static TeleportArea Area(string name, Vector3 pos, string target, params object[] fields)
	{
		// A trigger box on the trigger layer; the player's body entering it starts the teleport.
		GameObject go = BCScene.Box(name, pos, new Vector3(0.5f, 0.5f, 0.5f), BCScene.TriggerLayer, trigger: true).gameObject;
		go.SetActive(false);
		TeleportArea area = Add<TeleportArea>(go, "_targetName", target);
		for (int i = 0; i + 1 < fields.Length; i += 2) TestScene.Set(area, (string)fields[i], fields[i + 1]);
		go.SetActive(true);
		return area;
	}

	[Fact]
	public void ThePlayerEnteringAnAreaIsMovedToTheNamedTargetsOffsetWithEffectsAndListenersTold()
	{
		TestScene.Fresh();
		Room();
		SoundClip whoosh = Fx.Sound("whoosh", 0.5f), pop = Fx.Sound("pop", 0.5f);
		// Exit at z 6 with offset (0, 0, 1) gives a landing point at z 7. Elsewhere is a second
		// target that the portal does not name.
		Target("Exit", new Vector3(-4, 0.5f, 6), "_offset", new Vector3(0, 0, 1));
		Target("Elsewhere", new Vector3(4, 0.5f, 6));
		Area("Portal", new Vector3(2, 0.5f, 0), "Exit",
			"_inEffect", Fx.Prefab<DummyQuickEffect>("In", "_sound", whoosh), "_outEffect", Fx.Prefab<DummyQuickEffect>("Out", "_sound", pop));
		Entity player = Make("Player", Vector3.zero, 3, go => go.AddComponent<Teleportable>());
		var listener = new Listener();
		Teleportable.AddTeleportableListener(player.gameObject, listener);
		Steps(1);

		player.SetMoveDirection(Vector3.right, true);
		// Stops stepping as soon as the listener hears of a teleport, after at most 30 frames.
		for (int i = 0; i < 30 && listener.heard.Count == 0; i++) Steps(1);
		Assert.Equal(-4f, player.WorldPosition.x, 3);
		Assert.Equal(7f, player.WorldPosition.z, 3);
		// The listener hears y 0.5, the target's height, while the player's own y stays at 0.
		Assert.Equal(0f, player.WorldPosition.y, 2);
		Assert.Equal(new[] { new Vector3(-4, 0.5f, 7) }, listener.heard);
		// The in effect (whoosh) plays at the portal's x of 2, and the out effect (pop) plays at
		// the landing point's z of 7.
		Assert.Equal(2f, Assert.Single(Fx.Playing("whoosh")).transform.position.x, 3);
		Assert.Equal(7f, Assert.Single(Fx.Playing("pop")).transform.position.z, 3);
	}

	[Fact]
	public void ABlockedOrMissingTargetKeepsThePlayerAndTheEnableTriggerFiresOnlyWhileItCanTeleport()
	{
		TestScene.Fresh();
		LevelRoom room = Room();
		// The endpoint is traced against the wall layer only. The block placed on that layer at z
		// 7 is what the trace meets.
		TeleportTarget exit = Target("Exit", new Vector3(-4, 0.5f, 6), "_traceEndpoint", true, "_traceLayer", (LayerMask)(1 << BCScene.WallLayer));
		GameObject block = BCScene.Box("Block", new Vector3(-4, 0.5f, 7), new Vector3(0.5f, 0.5f, 0.5f), BCScene.WallLayer).gameObject;
		TeleportArea portal = Area("Portal", new Vector3(2, 0.5f, 0), "Exit");
		GameObject lamp = new GameObject("Lamp");
		lamp.SetActive(false);
		lamp.transform.SetParent(room.transform, false);
		lamp.AddComponent<RoomObject>();
		// The lamp is a room object whose trigger watches the portal. It is built inactive and
		// activated only after its fields are set.
		TeleportEnableTrigger lit = Add<TeleportEnableTrigger>(lamp, "_targets", new RoomAction[0], "_teleporter", portal);
		lamp.SetActive(true);
		room.Activate();
		Entity player = Make("Player", Vector3.zero, 3, go => go.AddComponent<Teleportable>());
		Steps(1);

		player.SetMoveDirection(Vector3.right, true);
		Steps(30);
		// With the target blocked, the player walks into the area and stays near x 2 instead of
		// being moved.
		Assert.InRange(player.WorldPosition.x, 1.5f, 2.5f);
		Assert.False(lit.IsFired);

		block.SetActive(false);
		player.StopMoving();
		// With the block gone, the player, still standing in the area, is teleported within two
		// frames, and the enable trigger fires.
		Steps(2);
		Assert.True(lit.IsFired);
		Assert.Equal(-4f, player.WorldPosition.x, 3);

		exit.gameObject.SetActive(false);
		Steps(1);
		// Deactivating the target unfires the trigger, since the area has nothing left to send to.
		Assert.False(lit.IsFired);
	}

	[Fact]
	public void AShotThroughAPortalComesOutAtTheTargetTurnedToItAndFliesOn()
	{
		TestScene.Fresh();
		Room();
		// With _rotate set, the exit's facing (+x) is used for what comes out of it.
		Target("Exit", new Vector3(-4, 0.5f, 6), "_offset", Vector3.zero, "_rotate", true).transform.forward = Vector3.right;
		// The portal at z 3 faces +z, along the shot's path from the origin.
		Area("Portal", new Vector3(0, 0.5f, 3), "Exit", "_forward", Vector3.forward);
		Entity foe = Make("Foe", new Vector3(-1, 0, 6), 3);
		Projectile arrow = ProjectileTests.Prefab("Arrow", 10, 2, ProjectileTests.Damaging, go => go.AddComponent<ProjHitTeleportable>());
		Steps(1);

		// The mask includes the trigger layer, so the projectile meets the portal's trigger box as
		// well as bodies.
		var data = new Projectile.ProjectileData(new HitData(Vector3.zero, Vector3.forward, null, Damage(1)),
			(1 << BCScene.BodyLayer) | (1 << BCScene.TriggerLayer), Vector3.forward, null);
		Projectile shot = ProjectileFactory.Instance.GetProjectile(arrow, null, new Vector3(0, 0.5f, 0), data);
		Steps(60);
		// The foe stands at x -1 on the exit's row, 3 units along +x from it. Its hp reading 2
		// shows the shot left the exit turned to +x and hit it.
		Assert.Equal(2f, foe.GetEntityComponent<Killable>().CurrentHp);
		Assert.False(shot.gameObject.activeSelf);
	}
}
