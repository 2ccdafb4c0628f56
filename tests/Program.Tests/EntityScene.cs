using System.Collections.Generic;
using UnityEngine;

/// <summary>What a level scene and an entity prefab hold for the entity tests, built in code.</summary>
public static class EntityScene
{
	public static readonly DamageType Melee = ScriptableObject.CreateInstance<DamageType>();

	public static HitData.BaseDamage Damage(float amount, DamageType type = null)
	{
		var dmg = new HitData.BaseDamage();
		dmg.data = new[] { new HitData.BaseDamage.Data { type = type ?? Melee, damage = amount } };
		dmg.statusData = new HitData.BaseDamage.StatusData[0];
		dmg.critData = new HitData.BaseDamage.CritData[0];
		return dmg;
	}

	public static T Add<T>(GameObject go, params object[] fields) where T : Component
	{
		T c = go.AddComponent<T>();
		for (int i = 0; i + 1 < fields.Length; i += 2) TestScene.Set(c, (string)fields[i], fields[i + 1]);
		return c;
	}

	/// <summary>
	/// An entity as its prefab holds it: a walking mover, a hittable, hit points (none when hp is
	/// 0), a body with a sphere collider standing on the floor layer, and the given parts; then woken
	/// and activated at pos.
	/// </summary>
	public static Entity Make(string name, Vector3 pos, float hp, params System.Action<GameObject>[] parts)
	{
		Entity ent = Prefab(name, hp, parts);
		ent.transform.position = pos;
		ent.gameObject.SetActive(true);
		ent.Activate();
		return ent;
	}

	/// <summary>The same entity left asleep, as a prefab that the entity factory copies.</summary>
	public static Entity Prefab(string name, float hp, params System.Action<GameObject>[] parts)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.layer = BCScene.BodyLayer;
		Entity ent = Add<Entity>(go, "_floorLayer", (LayerMask)(1 << BCScene.FloorLayer));
		TestScene.Set(ent, "_defaultMover", Add<Moveable>(go, "_moverName", "walk", "_speed", 4f, "_moveAnim", "walk", "_idleAnim", "idle"));
		Add<BC_Body>(go);
		Add<BC_ColliderSphere>(go, "_center", new Vector3(0, 0.5f, 0), "_radius", 0.4f,
			"_collidesWith", (LayerMask)((1 << BCScene.WallLayer) | (1 << BCScene.TriggerLayer)));
		go.AddComponent<EntityHittable>();
		if (hp > 0) Add<Killable>(go, "_maxHp", hp, "_hitPrio", 10);
		foreach (var part in parts) part(go);
		return ent;
	}

	/// <summary>An animator on a Model child with clips of the given names, each a second long.</summary>
	public static void Animated(GameObject go, params string[] clips)
	{
		GameObject model = new GameObject("Model");
		model.transform.SetParent(go.transform, false);
		var list = new List<AnimationClip>();
		foreach (string c in clips) list.Add(new AnimationClip { name = c, length = 1f });
		Add<Animation>(model, "_animations", list.ToArray(), "playAutomatically", false);
		Add<EntityAnimator>(model, "_anims", new EntityAnimator.AnimationData[0]);
	}

	/// <summary>An attack action named "attack" with a melee attack hitting the body layer at a quarter of its time.</summary>
	public static void Attacker(GameObject go, float damage)
	{
		var melee = new MeleeAttack.AttackData { damage = Damage(damage), range = 1.5f, angle = 120f, hitLayers = 1 << BCScene.BodyLayer };
		MeleeAttack attack = Add<MeleeAttack>(go, "_data", melee, "_attackActionTime", 0.25f);
		var data = new AttackAction.Data();
		TestScene.Set(data, "_timePrios", new[] { new EntityAction.TimePrio { timeMul = 0, prio = 10 } });
		TestScene.Set(data, "_moveSpeed", AnimationCurve.Linear(0, 0, 1, 0));
		Add<AttackAction>(go, "_actionName", "attack", "_attackAnim", "attack", "_attackTime", 0.4f, "_data", data, "_currentAttack", attack);
	}

	public static JumpAction Jump(GameObject go, string name, int prio)
	{
		return Add<JumpAction>(go, "_actionName", name, "_priority", prio, "_jumpTime", 0.5f, "_height", 2f,
			"_movementCurve", AnimationCurve.Linear(0, 0, 1, 1),
			"_jumpCurve", new AnimationCurve(new Keyframe(0, 0, 4, 4), new Keyframe(0.5f, 1, 0, 0), new Keyframe(1, 0, -4, -4)));
	}

	/// <summary>The room the level's objects go into, and its floor.</summary>
	public static LevelRoom Room()
	{
		BCScene.World();
		BCScene.Floor();
		GameObject go = new GameObject("Room");
		go.SetActive(false);
		LevelRoom room = Add<LevelRoom>(go, "_bounds", new Bounds(Vector3.zero, new Vector3(20, 10, 20)));
		go.SetActive(true);
		return room;
	}

	public static HitResult Hit(Entity ent, float damage, Component attacker = null)
	{
		return ent.GetComponent<Hittable>().DoHit(new HitData(ent.WorldPosition, Vector3.forward, attacker, Damage(damage)));
	}

	/// <summary>The name of the animation the entity's Animation plays, or null.</summary>
	public static string Playing(Entity ent)
	{
		foreach (AnimationState s in ent.GetComponentInChildren<Animation>()) if (s.enabled) return s.name;
		return null;
	}

	/// <summary>A component on its own new object, its serialized fields set before it wakes.</summary>
	public static T Part<T>(string name, params object[] fields) where T : Component
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		T c = Add<T>(go, fields);
		go.SetActive(true);
		return c;
	}
}
