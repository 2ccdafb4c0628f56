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
		go.SetActive(false);
		T comp = go.AddComponent<T>();
		for (int i = 0; i + 1 < fields.Length; i += 2) TestScene.Set(comp, (string)fields[i], fields[i + 1]);
		return comp;
	}

	public static SoundClip Sound(string name, float seconds, bool loop = false)
	{
		AudioClip clip = AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
		return TestScene.Asset<SoundClip>(name, "_clips", new[] { clip }, "_loop", loop);
	}

	public static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-4f)
	{
		Assert.True((expected - actual).magnitude < tolerance, "expected " + expected.ToString("F4") + ", got " + actual.ToString("F4"));
	}

	public static AudioSource[] Playing(string clip)
	{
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
		Engine.Step();

		PoolReference<DummyBaseEffect> first = EffectFactory.Instance.CreateEffect(prefab, new BaseEffect.EffectData { target = target });
		DummyBaseEffect effect = first.Object;
		Assert.True(first.IsValid);
		Assert.True(effect.gameObject.activeInHierarchy);
		Assert.Equal(target.position, effect.transform.position);
		Assert.Same(EffectFactory.Instance.EffectRoot, effect.transform.parent);
		// Its sound follows the target.
		target.position = new Vector3(4, 0, 0);
		Engine.Step();
		AudioSource hum = Assert.Single(Fx.Playing("hum"));
		Assert.Equal(target.position, hum.transform.position);

		effect.Stop();
		Assert.False(first.IsValid);
		Assert.False(effect.gameObject.activeSelf);
		Assert.Empty(Fx.Playing("hum"));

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
		DummyQuickEffect prefab = Fx.Prefab<DummyQuickEffect>("Pop", "_sound", pop, "_moreSounds", new[] { ring, null });
		Engine.Step();

		EffectFactory.Instance.PlayQuickEffect(prefab, new Vector3(5, 0, 0), null);
		AudioSource source = Assert.Single(Fx.Playing("pop"));
		Assert.Equal(new Vector3(5, 0, 0), source.transform.position);
		Assert.Single(Fx.Playing("ring"));
		Engine.Step();
		Assert.Single(Fx.Playing("pop"));

		EffectFactory.Instance.PlayQuickEffect(prefab, Vector3.zero, null);
		Assert.Equal(2, Fx.Playing("pop").Length);
		Assert.Single(EffectFactory.Instance.QuickEffectRoot.GetComponentsInChildren<DummyQuickEffect>(true));
		// The sounds end with their clips.
		Engine.Run(0.6f);
		Assert.Empty(Fx.Playing("pop"));
	}
}
