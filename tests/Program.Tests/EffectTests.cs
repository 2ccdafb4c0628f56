/*
 * Builds effect prefabs, sound assets and materials in code, then checks how the effect factory
 * creates, places, pools, stops and reuses effects, and how material changes land on copies and
 * are undone. Fx makes inactive prefabs whose serialized fields are set by name through
 * TestScene.Set before they wake. It also makes sound assets from silent generated clips and finds
 * playing audio sources by clip name. Each test starts from TestScene.Fresh and advances time with
 * Engine.Step or Engine.Run. Both classes share the "engine" xunit collection, so their tests
 * never run in parallel with each other.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Prefabs and sound assets as a scene's serialized fields would hold them.</summary>
public static class Fx
{
	/// <summary>An inactive object holding the component, used as a prefab.</summary>
	public static T Prefab<T>(string name, params object[] fields) where T : Component
	{
		GameObject go = new GameObject(name);
		// The object stays inactive so the added component does not wake (Awake does not run)
		// until something activates it, which lets its fields be set first.
		go.SetActive(false);
		T comp = go.AddComponent<T>();
		// fields holds name/value pairs, so ("_sound", clip) sets one field; the i + 1 bound skips
		// a trailing name with no value.
		for (int i = 0; i + 1 < fields.Length; i += 2) TestScene.Set(comp, (string)fields[i], fields[i + 1]);
		return comp;
	}

	public static SoundClip Sound(string name, float seconds, bool loop = false)
	{
		// The clip is silent, mono, at 44100 Hz with 44100 * seconds samples: 0.5 s gives 22050
		// samples, so it lasts half a second. Tests that wait past a clip's end depend on this
		// length.
		AudioClip clip = AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
		// The clip's name is what Playing later matches on, so each sound in a test gets a
		// distinct name.
		return TestScene.Asset<SoundClip>(name, "_clips", new[] { clip }, "_loop", loop);
	}

	public static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-4f)
	{
		// Compares by distance, not exact equality, so float error under the tolerance (default
		// 0.0001) passes.
		Assert.True((expected - actual).magnitude < tolerance, "expected " + expected.ToString("F4") + ", got " + actual.ToString("F4"));
	}

	public static AudioSource[] Playing(string clip)
	{
		// Searches every active AudioSource in the scene, pooled ones included, and keeps those
		// playing the named clip; tests count these to tell how many sounds an effect started.
		return Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.clip != null && s.clip.name == clip).ToArray();
	}
}

[Collection("engine")]
public class EffectTests
{
	[Fact]
	public void AnEffectPlaysAtItsTargetGoesBackToThePoolOnStopAndIsReused()
	{
		TestScene.Fresh();
		DummyBaseEffect prefab = Fx.Prefab<DummyBaseEffect>("Glow", "_sound", Fx.Sound("hum", 1f, loop: true));
		Transform target = new GameObject("Target").transform;
		target.position = new Vector3(1, 2, 3);
		// One step wakes the newly built objects before the factory is first used.
		Engine.Step();

		// CreateEffect hands back a pool reference rather than the object; the effect is expected
		// at the target's position and parented under EffectRoot.
		PoolReference<DummyBaseEffect> first = EffectFactory.Instance.CreateEffect(prefab, new BaseEffect.EffectData { target = target });
		DummyBaseEffect effect = first.Object;
		Assert.True(first.IsValid);
		Assert.True(effect.gameObject.activeInHierarchy);
		Assert.Equal(target.position, effect.transform.position);
		Assert.Same(EffectFactory.Instance.EffectRoot, effect.transform.parent);
		// Its sound follows the target.
		target.position = new Vector3(4, 0, 0);
		// The step gives the looping sound a chance to follow the moved target before its position
		// is checked.
		Engine.Step();
		AudioSource hum = Assert.Single(Fx.Playing("hum"));
		Assert.Equal(target.position, hum.transform.position);

		// Stopping returns the effect to the pool: the reference turns invalid, the object is
		// deactivated and its looping sound ends.
		effect.Stop();
		Assert.False(first.IsValid);
		Assert.False(effect.gameObject.activeSelf);
		Assert.Empty(Fx.Playing("hum"));

		// The same prefab is asked for again and the very same pooled object comes back, while the
		// first reference stays invalid, so an old reference cannot reach the reused effect.
		PoolReference<DummyBaseEffect> second = EffectFactory.Instance.CreateEffect(prefab, new BaseEffect.EffectData { target = target });
		Assert.Same(effect, second.Object);
		Assert.True(effect.gameObject.activeSelf);
		Assert.False(first.IsValid);
		Assert.Single(Fx.Playing("hum"));
	}

	[Fact]
	public void AQuickEffectPlaysItsSoundsOnceAtItsPositionAndIsReused()
	{
		TestScene.Fresh();
		SoundClip pop = Fx.Sound("pop", 0.5f), ring = Fx.Sound("ring", 0.5f);
		// _moreSounds holds a null slot; exactly one ring is expected, so the null entry plays
		// nothing.
		DummyQuickEffect prefab = Fx.Prefab<DummyQuickEffect>("Pop", "_sound", pop, "_moreSounds", new[] { ring, null });
		Engine.Step();

		// A quick effect returns nothing to hold; its sounds play at the given position.
		EffectFactory.Instance.PlayQuickEffect(prefab, new Vector3(5, 0, 0), null);
		AudioSource source = Assert.Single(Fx.Playing("pop"));
		Assert.Equal(new Vector3(5, 0, 0), source.transform.position);
		Assert.Single(Fx.Playing("ring"));
		// After a step the 0.5 s pop is still playing.
		Engine.Step();
		Assert.Single(Fx.Playing("pop"));

		// Two pops play at once yet only one effect object sits under QuickEffectRoot (inactive
		// ones counted), so the quick effect was reused while its first sound went on.
		EffectFactory.Instance.PlayQuickEffect(prefab, Vector3.zero, null);
		Assert.Equal(2, Fx.Playing("pop").Length);
		Assert.Single(EffectFactory.Instance.QuickEffectRoot.GetComponentsInChildren<DummyQuickEffect>(true));
		// The sounds end with their clips.
		Engine.Run(0.6f);
		Assert.Empty(Fx.Playing("pop"));
	}
	[Fact]
	public void CompoundDelayedAndRepeatingEffectsPlayTheirPartsWhenTheySay()
	{
		TestScene.Fresh();
		// Clips are 5 s long so every sound started in this test is still playing whenever it is
		// counted.
		DummyQuickEffect pop = Fx.Prefab<DummyQuickEffect>("Pop", "_sound", Fx.Sound("pop", 5f));
		DummyQuickEffect ring = Fx.Prefab<DummyQuickEffect>("Ring", "_sound", Fx.Sound("ring", 5f));
		// The compound plays each listed part at once.
		CompoundQuickEffect both = Fx.Prefab<CompoundQuickEffect>("Both", "_effects", new BaseQuickEffect[] { pop, ring });
		// Parts start after _countdown, 0.5 s here.
		DelayedEffect later = Fx.Prefab<DelayedEffect>("Later", "_realEffects", new BaseQuickEffect[] { ring }, "_countdown", 0.5f);
		// Repeats its parts every 0.3 s (a Range with equal ends) for _time of 1 s, with no
		// position jitter.
		TimedRepeatEffect rain = Fx.Prefab<TimedRepeatEffect>("Rain", "_realEffects", new BaseQuickEffect[] { pop },
			"_repeatInterval", new Range(0.3f, 0.3f), "_time", 1f, "_posRandomizeValue", Vector3.zero);
		Engine.Step();
		EffectFactory factory = EffectFactory.Instance;

		factory.PlayQuickEffect(both, Vector3.zero, null);
		Assert.Single(Fx.Playing("pop"));
		Assert.Single(Fx.Playing("ring"));
		factory.PlayQuickEffect(later, Vector3.zero, null);
		// At 0.4 s only the compound's ring plays; by 0.6 s the delayed ring has joined it.
		Engine.Run(0.4f);
		Assert.Single(Fx.Playing("ring"));
		Engine.Run(0.2f);
		Assert.Equal(2, Fx.Playing("ring").Length);

		// Three bursts in its second, 0.3 apart, and nothing after.
		factory.PlayQuickEffect(rain, new Vector3(3, 0, 0), null);
		// Four pops: the compound's, still within its 5 s clip after 1.7 s, plus three repeats.
		Engine.Run(1.1f);
		Assert.Equal(4, Fx.Playing("pop").Length);
		// Half a second more adds none, so the repeating stopped once _time ran out.
		Engine.Run(0.5f);
		Assert.Equal(4, Fx.Playing("pop").Length);

		// A substitution table swaps one effect for another and leaves the rest.
		EffectTransformationData swap = TestScene.Asset<EffectTransformationData>("Swap",
			"_transform", new[] { new EffectTransformationData.Data { from = pop, to = ring } }, "_baseTransform", new EffectTransformationData.BaseData[0]);
		// GetEffect returns the substitute for a listed effect, the effect itself when unlisted,
		// and the effect itself when the table is null.
		Assert.Same(ring, EffectTransformationData.GetEffect(swap, pop));
		Assert.Same(both, EffectTransformationData.GetEffect(swap, both));
		Assert.Same(pop, EffectTransformationData.GetEffect(null, pop));
	}

	[Fact]
	public void ADynamicCompoundRunsItsPartsAndEndsWhenTheyAllHave()
	{
		TestScene.Fresh();
		DummyBaseEffect hum = Fx.Prefab<DummyBaseEffect>("Hum", "_sound", Fx.Sound("hum", 1f, loop: true));
		DummyBaseEffect buzz = Fx.Prefab<DummyBaseEffect>("Buzz", "_sound", Fx.Sound("buzz", 1f, loop: true), "_scaleVolume", true);
		DynamicCompoundEffect group = Fx.Prefab<DynamicCompoundEffect>("Group");
		Transform target = new GameObject("Target").transform;
		Engine.Step();

		// Both parts run under one group with power 0.5.
		DynamicCompoundEffect.Data data = new DynamicCompoundEffect.Data { target = target, power = 0.5f };
		data.AddEffect(hum);
		data.AddEffect(buzz);
		DynamicCompoundEffect running = EffectFactory.Instance.CreateEffect(group, data).Object;
		Assert.Single(Fx.Playing("hum"));
		// Only buzz sets _scaleVolume, so its volume follows power: 0.5 at start, 0.25 after
		// SetPower.
		Assert.Equal(0.5f, Assert.Single(Fx.Playing("buzz")).volume);
		running.SetPower(0.25f);
		Assert.Equal(0.25f, Assert.Single(Fx.Playing("buzz")).volume);

		// Stop silences every part at once, but the group itself is deactivated only after a
		// further step.
		running.Stop();
		Assert.Empty(Fx.Playing("hum"));
		Assert.Empty(Fx.Playing("buzz"));
		Engine.Step();
		Assert.False(running.gameObject.activeSelf);
	}

	[Fact]
	public void ARoomEventPlaysItsEffectsInAndOutAndAnEffectedObjectKeepsItsOwnWhileEnabled()
	{
		TestScene.Fresh();
		DummyQuickEffect pop = Fx.Prefab<DummyQuickEffect>("Pop", "_sound", Fx.Sound("pop", 5f));
		DummyQuickEffect ring = Fx.Prefab<DummyQuickEffect>("Ring", "_sound", Fx.Sound("ring", 5f));
		DummyBaseEffect glow = Fx.Prefab<DummyBaseEffect>("Glow", "_sound", Fx.Sound("hum", 1f, loop: true));
		LevelRoom room = RoomScene.Room(RoomScene.Level(), "Room", Vector3.zero);
		GameObject torch = RoomScene.Obj(room, "Torch", new Vector3(3, 0, 0));
		// A trigger with no targets serves only as a source of fire and unfire events.
		DummyTrigger trigger = EntityScene.Add<DummyTrigger>(torch, "_targets", new RoomAction[0]);
		// The observer plays _onEffect on fire and _offEffect on unfire, and keeps _contEffect
		// running between them.
		EntityScene.Add<EffectEventObserver>(torch, "_trigger", trigger, "_onEffect", pop, "_offEffect", ring, "_contEffect", glow);
		torch.SetActive(true);
		Engine.Step();
		room.Activate();

		trigger.Fire();
		// The on effect plays at the torch's position, (3, 0, 0).
		Assert.Equal(new Vector3(3, 0, 0), Assert.Single(Fx.Playing("pop")).transform.position);
		Assert.Single(Fx.Playing("hum"));
		trigger.Unfire();
		Assert.Single(Fx.Playing("ring"));
		Assert.Empty(Fx.Playing("hum"));

		GameObject lamp = new GameObject("Lamp");
		lamp.SetActive(false);
		lamp.transform.position = new Vector3(0, 0, 5);
		// The lamp is inactive while _effects (with a null slot) and _startEffect are set, so they
		// are in place when it wakes.
		EntityScene.Add<EffectedObject>(lamp, "_effects", new BaseEffect[] { glow, null }, "_startEffect", pop);
		lamp.SetActive(true);
		// Two pops: the lamp's start effect plus the torch's earlier one, still inside its 5 s
		// clip.
		Assert.Equal(2, Fx.Playing("pop").Length);
		DummyBaseEffect lit = EffectFactory.Instance.EffectRoot.GetComponentInChildren<DummyBaseEffect>();
		Engine.Step();
		// After a step the glow's hum sits at the lamp's position.
		Assert.Equal(lamp.transform.position, Assert.Single(Fx.Playing("hum")).transform.position);
		// Disabling the lamp stops its hum and sends the glow back to the pool.
		lamp.SetActive(false);
		Assert.Empty(Fx.Playing("hum"));
		Assert.False(lit.gameObject.activeSelf);
	}
}

[Collection("engine")]
public class MaterialTests
{
	[Fact]
	public void ARoomEventSwapsTheMaterialInItsSlotAndTheRoomsResetPutsTheOldOneBack()
	{
		TestScene.Fresh();
		Material rock = Mat("Rock", Color.black), dull = Mat("Dull", Color.black), lit = Mat("Lit", Color.white);
		LevelRoom room = RoomScene.Room(RoomScene.Level(), "Room", Vector3.zero);
		GameObject crystal = RoomScene.Obj(room, "Crystal", Vector3.zero);
		MeshRenderer renderer = crystal.AddComponent<MeshRenderer>();
		renderer.sharedMaterials = new[] { rock, dull };
		DummyTrigger trigger = EntityScene.Add<DummyTrigger>(crystal, "_targets", new RoomAction[0]);
		// _matIndex 1 targets the second slot, which holds dull.
		EntityScene.Add<ChangeMaterialEventObserver>(crystal, "_trigger", trigger, "_renderer", renderer, "_material", lit, "_matIndex", 1);
		crystal.SetActive(true);
		room.Activate();

		trigger.Fire();
		// Only slot 1 changes; rock in slot 0 stays.
		Assert.Equal(new[] { rock, lit }, renderer.sharedMaterials);
		// Deactivating the room puts dull back in its slot.
		room.Deactivate();
		Assert.Equal(new[] { rock, dull }, renderer.sharedMaterials);
	}

	static Material Mat(string name, Color color)
	{
		// Materials here carry only a name and _Color, enough for reference and color checks.
		Material m = new Material((Shader)null) { name = name };
		m.SetColor("_Color", color);
		return m;
	}

	[Fact]
	public void ATintFadesInOverTheBaseOnACopyAndStoppingItRestoresTheBase()
	{
		TestScene.Fresh();
		Material skin = Mat("Skin", Color.white);
		MeshRenderer body = null;
		Entity hero = EntityScene.Make("Hero", Vector3.zero, 0, go =>
		{
			body = go.AddComponent<MeshRenderer>();
			body.sharedMaterial = skin;
			// Maps the Main material type to skin, which is what the tint effect's _matType
			// selects.
			EntityScene.Add<EntityGraphics>(go, "_renderer", body,
				"_data", new[] { new EntityGraphics.Data { type = GraphicsMaterialType.Main, mat = skin } });
		});
		// A red tint that fades in over 1 s.
		MaterialColorEffect prefab = Fx.Prefab<MaterialColorEffect>("Hurt", "_matType", GraphicsMaterialType.Main, "_color", Color.red, "_fadeTime", 1f);
		Engine.Step();

		MaterialColorEffect hurt = EffectFactory.Instance.CreateEffect(prefab, new BaseEffect.EffectData { target = hero.transform, graphics = hero.RealGraphics }).Object;
		// Halfway through the 1 s fade the color is about halfway from white to red: r stays 1, g
		// and b near 0.5. The change is on a copy; skin keeps white.
		Engine.Run(0.5f);
		Material shown = body.sharedMaterial;
		Assert.NotSame(skin, shown);
		Assert.Equal(Color.white, skin.GetColor("_Color"));
		Color c = shown.GetColor("_Color");
		Assert.Equal(1f, c.r, 3);
		Assert.InRange(c.g, 0.45f, 0.55f);
		Assert.Equal(c.g, c.b, 3);

		hurt.Stop();
		// After stopping and 1.1 s more, the effect is deactivated and the body shows skin itself
		// again.
		Engine.Run(1.1f);
		Assert.False(hurt.gameObject.activeSelf);
		Assert.Same(skin, body.sharedMaterial);
	}

	[Fact]
	public void TintsStackByPriorityBlendingFromTheLowestAndTexturesTakeTheHighest()
	{
		Material baseMat = Mat("Base", Color.white), real = Mat("Real", Color.white);
		baseMat.SetColor("_OutlineColor", Color.white);
		// real receives the result, baseMat is the source, and _OutlineColor is the extra color
		// property tinted here.
		MaterialAffector affector = new MaterialAffector(real, baseMat, "_OutlineColor");
		// With nothing applied, Material reports the base; once a change is made it reports real.
		Assert.Same(baseMat, affector.Material);

		// Red at priority 0 with 0.5 blends white halfway to red: (1, 0.5, 0.5, 1). _Color is left
		// white.
		MaterialColorer red = affector.AffectColor(Color.red, 0, 0.5f);
		affector.Update();
		Assert.Equal(new Color(1f, 0.5f, 0.5f, 1f), real.GetColor("_OutlineColor"));
		Assert.Equal(Color.white, real.GetColor("_Color"));
		Assert.Same(real, affector.Material);

		// A higher priority blends over the lower ones; an equal one added later goes under the older.
		MaterialColorer blue = affector.AffectColor(Color.blue, 5, 1f);
		affector.AffectColor(Color.green, 5, 1f);
		affector.Update();
		Assert.Equal(Color.blue, real.GetColor("_OutlineColor"));
		blue.Stop();
		affector.Update();
		Assert.Equal(Color.green, real.GetColor("_OutlineColor"));

		Texture2D low = new Texture2D(1, 1), high = new Texture2D(1, 1);
		// Textures do not blend: priority 3 wins even though the priority 1 texture was added
		// after it.
		affector.AffectTexture(high, "_MainTex", 3);
		MaterialTexturer lowTex = affector.AffectTexture(low, "_MainTex", 1);
		affector.Update();
		Assert.Same(high, real.GetTexture("_MainTex"));

		// Reset restores the base color, leaves _MainTex null and empties the affector.
		affector.Reset();
		Assert.Equal(Color.white, real.GetColor("_OutlineColor"));
		Assert.Null(real.GetTexture("_MainTex"));
		Assert.True(affector.IsEmpty);
		// Handles from before the reset no longer affect it: changing Mu or stopping leaves it
		// empty.
		red.Mu = 1f;
		lowTex.Stop();
		Assert.True(affector.IsEmpty);
	}

	[Fact]
	public void SharedMaterialsAreSwappedForCopiesThatTakeTheChanges()
	{
		TestScene.Fresh();
		Material glow = Mat("Glow", Color.white), rock = Mat("Rock", Color.black);
		MeshRenderer lamp = new GameObject("Lamp").AddComponent<MeshRenderer>();
		lamp.sharedMaterials = new[] { rock, glow };
		SharedRendererInterface shared = lamp.gameObject.AddComponent<SharedRendererInterface>();
		TestScene.Set(shared, "_mat", glow);
		// Only the slot holding _mat is swapped for a copy that takes yellow; rock and the
		// original glow stay unchanged.
		shared.SetColor(Color.yellow);
		Assert.Same(rock, lamp.sharedMaterials[0]);
		Assert.NotSame(glow, lamp.sharedMaterials[1]);
		Assert.Equal(Color.yellow, lamp.sharedMaterials[1].GetColor("_Color"));
		Assert.Equal(Color.white, glow.GetColor("_Color"));

		// A level part gives all renderers below it one copy each of its materials.
		GameObject part = new GameObject("Part");
		// The part stays inactive while its children and _baseMats are set, so activation finds
		// them in place.
		part.SetActive(false);
		MeshRenderer a = new GameObject("A").AddComponent<MeshRenderer>(), b = new GameObject("B").AddComponent<MeshRenderer>();
		a.transform.SetParent(part.transform, false);
		b.transform.SetParent(part.transform, false);
		a.sharedMaterial = glow;
		b.sharedMaterials = new[] { rock, glow };
		CombinedMaterialUpdater combined = part.AddComponent<CombinedMaterialUpdater>();
		TestScene.Set(combined, "_baseMats", new[] { glow });
		part.SetActive(true);
		combined.SetFloat("_Pulse", 0.5f);
		// Both renderers get one shared copy of glow, which takes the float, while glow itself
		// keeps 0 and rock is untouched.
		Assert.Same(a.sharedMaterial, b.sharedMaterials[1]);
		Assert.Equal(0.5f, a.sharedMaterial.GetFloat("_Pulse"));
		Assert.Equal(0f, glow.GetFloat("_Pulse"));
		Assert.Same(rock, b.sharedMaterials[0]);
	}
}
