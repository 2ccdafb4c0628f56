/*
 * Checks how entities look: animation data that fires timed effects and chains to a next
 * animation, alternate models picked by a state variable, a melee weapon's extending graphics, and
 * water that bobs and shares an animated copy of its material. Models, clips and prefabs are built
 * in code with serialized fields set by name, mostly before the objects wake. Each test starts
 * from TestScene.Fresh and advances with Steps or Engine.Run.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static EntityScene;
using static TestScene;

[Collection("engine")]
public class EntityGraphicsTests
{
	static EntityAnimator.AnimationData Anim(string name, string next, params EntityAnimator.EffectData[] effects)
	{
		var data = new EntityAnimator.AnimationData();
		TestScene.Set(data, "_name", name);
		TestScene.Set(data, "_nextAnim", next);
		TestScene.Set(data, "_effects", effects);
		return data;
	}

	/// <summary>A model with the animator: "idle" loops, "swing" and "hurt" play once, each a second long.</summary>
	static void Model(GameObject go, params EntityAnimator.AnimationData[] anims)
	{
		GameObject model = new GameObject("Model");
		model.transform.SetParent(go.transform, false);
		var clips = new List<AnimationClip> { new AnimationClip { name = "idle", length = 1f, wrapMode = WrapMode.Loop } };
		foreach (string c in new[] { "swing", "hurt" }) clips.Add(new AnimationClip { name = c, length = 1f, wrapMode = WrapMode.Once });
		// playAutomatically off, so nothing plays until the entity asks.
		Add<Animation>(model, "_animations", clips.ToArray(), "playAutomatically", false);
		Add<EntityAnimator>(model, "_anims", anims);
	}

	[Fact]
	public void PlayingAnAnimationFiresItsTimedEffectsAndMovesOnToItsNextWhilePushAndPopRestore()
	{
		TestScene.Fresh();
		SoundClip whoosh = Fx.Sound("whoosh", 0.2f);
		// timeIsPercent makes 0.5 mean half the animation, 0.5 s of the 1 s swing.
		var effect = new EntityAnimator.EffectData { time = 0.5f, timeIsPercent = true, effect = Fx.Prefab<DummyQuickEffect>("Whoosh", "_sound", whoosh) };
		Entity ent = Make("Knight", new Vector3(3, 0, 0), 0, go => Model(go, Anim("swing", "idle", effect), Anim("idle", null)));
		Steps(1);

		ent.PlayAnimation("swing");
		Assert.Equal("swing", Playing(ent));
		// The checks put that halfway mark between step 20 and step 35; the sound plays at the
		// knight's x of 3.
		Steps(20);
		Assert.Empty(Fx.Playing("whoosh"));
		Steps(15);
		Assert.Equal(3f, Assert.Single(Fx.Playing("whoosh")).transform.position.x, 3);
		// Once swing ends its _nextAnim, idle, takes over.
		Steps(30);
		Assert.Equal("idle", Playing(ent));

		// Pushing plays hurt over idle; popping that state brings idle back.
		EntityAnimator.AnimatorState hurt = ent.PushAnimation("hurt");
		Assert.Equal("hurt", Playing(ent));
		ent.PopAnimation(hurt);
		Assert.Equal("idle", Playing(ent));
		// An unknown name returns null and leaves the current animation playing.
		Assert.Null(ent.PlayAnimation("missing"));
		Assert.Equal("idle", Playing(ent));
	}

	[Fact]
	public void AlternateModelsSwapWhenTheirVariableChangesAndAnUnmappedValueRestoresTheDefault()
	{
		TestScene.Fresh();
		Mesh plain = new Mesh { name = "Plain" }, armored = new Mesh { name = "Armored" };
		Material cloth = new Material((Shader)null) { name = "Cloth" }, steel = new Material((Shader)null) { name = "Steel" };
		var alt = new EntityAltModels.AltMesh { name = "armored", mesh = armored, mats = new[] { steel }, data = new EntityGraphics.GfxData(new EntityGraphics.Data[0], new EntityGraphics.AltTex[0]) };
		var models = TestScene.Asset<EntityAltModelsData>("Models", "_meshes", new[] { alt },
			"_varConnects", new[] { new EntityAltModelsData.VarData { value = 1, mesh = "armored" } });
		SkinnedMeshRenderer skin = null;
		Entity ent = Make("Knight", Vector3.zero, 0, go =>
		{
			GameObject body = new GameObject("Body");
			body.transform.SetParent(go.transform, false);
			skin = body.AddComponent<SkinnedMeshRenderer>();
			skin.sharedMesh = plain;
			skin.sharedMaterials = new[] { cloth };
			Add<EntityGraphics>(go, "_renderer", skin, "_data", new EntityGraphics.Data[0]);
			Add<EntityAltModels>(go, "_data", models, "_listenVar", "armor");
		});

		// Value 1 swaps in the armored mesh and steel; 2 has no mapping, so plain and cloth
		// return.
		ent.SetStateVariable("armor", 1);
		Assert.Same(armored, skin.sharedMesh);
		Assert.Same(steel, skin.sharedMaterials[0]);
		ent.SetStateVariable("armor", 2);
		Assert.Same(plain, skin.sharedMesh);
		Assert.Same(cloth, skin.sharedMaterials[0]);
	}

	/// <summary>A spear prefab: it extends along its up axis over the attack, its shaft mesh stretching back to the hand.</summary>
	static WeaponGraphics Spear()
	{
		GameObject go = new GameObject("Spear");
		go.SetActive(false);
		GameObject shaft = new GameObject("Shaft");
		shaft.transform.SetParent(go.transform, false);
		MeshFilter filter = shaft.AddComponent<MeshFilter>();
		// The shaft runs from y 0 to y 1 along the up axis.
		filter.sharedMesh = new Mesh { vertices = new[] { new Vector3(0, 0, 0), new Vector3(0, 1, 0) } };
		MeshRenderer rend = shaft.AddComponent<MeshRenderer>();
		StretchMesh stretch = Add<StretchMesh>(shaft, "_filter", filter, "_renderer", rend);
		// The weapon rises linearly from 0 to 2 over the attack.
		return Add<WeaponGraphicsExtending>(go, "_extendCurve", AnimationCurve.Linear(0, 0, 1, 2), "_stretchMesh", stretch);
	}

	[Fact]
	public void AnAttacksWeaponShowsOnItsBoneExtendsWithItsStretchedShaftAndHidesAfter()
	{
		TestScene.Fresh();
		Room();
		WeaponGraphics spear = Spear();
		Entity ent = Make("Knight", Vector3.zero, 3, go =>
		{
			new GameObject("Hand").transform.SetParent(go.transform, false);
			Attacker(go, 1);
			TestScene.Set(go.GetComponent<MeleeAttack>(), "_weaponPrefab", spear);
			// The weapon instance is parented to the child bone named here.
			TestScene.Set(go.GetComponent<MeleeAttack>(), "_weaponBone", "Hand");
		});
		WeaponGraphics weapon = ent.GetComponent<MeleeAttack>().Graphics;
		// The instance exists under Hand before any attack, but hidden.
		Assert.Equal("Hand", weapon.transform.parent.name);
		Assert.False(weapon.gameObject.activeSelf);
		Steps(1);

		ent.Attack("attack", new EntityAction.ActionData { dir = Vector3.forward });
		Assert.True(weapon.gameObject.activeSelf);
		Steps(8);
		// Partway through, the weapon has moved up by reach; the shaft's bottom vertex sits at
		// -reach so the shaft still meets the hand, while the top stays at 1.
		float reach = weapon.transform.localPosition.y;
		Assert.InRange(reach, 0.5f, 1.8f);
		Vector3[] verts = weapon.GetComponentInChildren<MeshFilter>().sharedMesh.vertices;
		Assert.Equal(-reach, verts[0].y, 3);
		Assert.Equal(1f, verts[1].y, 3);
		// After the attack the weapon is hidden and its shaft renderer disabled.
		Steps(30);
		Assert.False(weapon.gameObject.activeSelf);
		Assert.False(weapon.GetComponentInChildren<MeshRenderer>(true).enabled);
	}

	[Fact]
	public void WaterBobsOverItsWaveTimeAndTheSceneRenderersShareItsAnimatedMaterial()
	{
		TestScene.Fresh();
		Material pond = new Material((Shader)null) { name = "Pond" };
		MeshRenderer shore = new GameObject("Shore").AddComponent<MeshRenderer>();
		shore.sharedMaterials = new[] { pond };
		GameObject go = new GameObject("Water");
		go.SetActive(false);
		// Amplitude 0.5 and a 2 s wave time.
		Add<Water>(go, "_height", 0.5f, "_waveTime", 2f, "_waterMats", new[] { pond });
		go.SetActive(true);
		// Activating gives other renderers that used pond a copy in its place.
		Material animated = shore.sharedMaterials[0];
		Assert.NotSame(pond, animated);

		// At 0.5 s, a quarter of the 2 s wave, the height is near 0.5 and the copy's _WaterHeight
		// matches; at 1.5 s it is near -0.5.
		Engine.Run(0.5f);
		Assert.InRange(go.transform.position.y, 0.49f, 0.5f);
		Assert.Equal(go.transform.position.y, animated.GetFloat("_WaterHeight"), 4);
		Engine.Run(1f);
		Assert.InRange(go.transform.position.y, -0.5f, -0.49f);

		// Water with only an advanced material puts its clone on the scene's renderers.
		Material sea = new Material((Shader)null) { name = "Sea" };
		shore.sharedMaterials = new[] { sea };
		GameObject advanced = new GameObject("AdvancedWater");
		advanced.SetActive(false);
		Add<Water>(advanced, "_waterMats", new Material[0], "_advancedMat", sea);
		advanced.SetActive(true);
		// With no _waterMats, the _advancedMat's copy is what replaces sea on the shore.
		Assert.NotSame(sea, shore.sharedMaterials[0]);
	}
}
