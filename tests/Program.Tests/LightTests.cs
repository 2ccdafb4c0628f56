/*
 * Covers lighting effects: a light changer that fades to the colour of its newest active tag, a
 * blob shadow placed on the floor under a target, and effects stacked over one target. The changer
 * is built inactive so its target and fade time are set before it wakes. The effect tests spawn
 * from prefabs through EffectFactory and step once before positions are read.
 */
using UnityEngine;
using Xunit;
using static BCScene;

[Collection("engine")]
public class LightTests
{
	[Fact]
	public void ALightFadesToItsNewestTagsColourAndBackWhenTheTagsGo()
	{
		TestScene.Fresh();
		Light lamp = new GameObject("Lamp").AddComponent<Light>();
		lamp.color = Color.white;
		GameObject changer = new GameObject("Changer");
		changer.SetActive(false);
		SmallLightChanger c = changer.AddComponent<SmallLightChanger>();
		TestScene.Set(c, "_target", lamp);
		TestScene.Set(c, "_changeTime", 0.5f);
		changer.SetActive(true);
		// Each tag is made inactive, given its colour, then enabled with the colour in place.
		SmallLightTag Tag(string name, Color color)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			TestScene.Set(go.AddComponent<SmallLightTag>(), "_color", color);
			go.SetActive(true);
			return go.GetComponent<SmallLightTag>();
		}

		SmallLightTag red = Tag("Red", Color.red);
		Engine.Run(0.25f);
		// Halfway through the 0.5 fade from white to red, green has dropped from 1 to about 0.5.
		Assert.InRange(lamp.color.g, 0.4f, 0.6f);
		Engine.Run(0.3f);
		Assert.Equal(Color.red, lamp.color);
		SmallLightTag blue = Tag("Blue", Color.blue);
		Engine.Run(0.6f);
		Assert.Equal(Color.blue, lamp.color);

		// The older tag takes over when the newer goes, then the base colour when none is left.
		blue.gameObject.SetActive(false);
		Engine.Run(0.6f);
		Assert.Equal(Color.red, lamp.color);
		// Destroying the last tag also ends its hold, and the lamp goes back to white.
		Object.Destroy(red.gameObject);
		Engine.Run(0.6f);
		Assert.Equal(Color.white, lamp.color);
	}

	[Fact]
	public void ABlobShadowSitsOnTheFloorUnderItsTargetAndFadesWithHeight()
	{
		TestScene.Fresh();
		World();
		Floor();
		GameObject blob = new GameObject("Blob");
		blob.SetActive(false);
		SpriteRenderer sprite = blob.AddComponent<SpriteRenderer>();
		BlobShadowEffect prefab = blob.AddComponent<BlobShadowEffect>();
		TestScene.Set(prefab, "_blobSprite", sprite);
		TestScene.Set(prefab, "_floorLayer", (LayerMask)(1 << FloorLayer));
		TestScene.Set(prefab, "_alphaScale", new Vector2(1f, 0.5f));
		Transform bird = new GameObject("Bird").transform;
		bird.position = new Vector3(2, 1, 3);
		Engine.Step();

		BlobShadowEffect shadow = EffectFactory.Instance.CreateEffect(prefab, new BaseEffect.EffectData { target = bird }).Object;
		Engine.Step();
		Fx.Near(new Vector3(2, 0.05f, 3), shadow.transform.position);
		// With _alphaScale at (1, 0.5) and the bird 1 above the floor, the shadow's alpha is 0.5
		// and it sits 0.05 over the floor.
		Assert.Equal(0.5f, shadow.GetComponent<SpriteRenderer>().color.a, 3);

		// Past the floor's edge it keeps the last floor height and follows across.
		bird.position = new Vector3(20, 1, 3);
		Engine.Step();
		Fx.Near(new Vector3(20, 0.05f, 3), shadow.transform.position);
		bird.gameObject.SetActive(false);
		Engine.Step();
		// Hiding the target hides its shadow.
		Assert.False(shadow.gameObject.activeSelf);
	}

	[Fact]
	public void StackedEffectsSitAboveEachOtherAndCloseUpWhenOneStops()
	{
		TestScene.Fresh();
		StackingObjectEffect prefab = Fx.Prefab<StackingObjectEffect>("Icon", "_height", 0.5f);
		Transform head = new GameObject("Head").transform;
		head.position = new Vector3(0, 2, 0);
		Engine.Step();

		BaseEffect.EffectData data = new BaseEffect.EffectData { target = head };
		StackingObjectEffect first = EffectFactory.Instance.CreateEffect(prefab, data).Object;
		StackingObjectEffect second = EffectFactory.Instance.CreateEffect(prefab, data).Object;
		Engine.Step();
		Fx.Near(new Vector3(0, 2, 0), first.transform.position);
		// The second icon sits one _height of 0.5 above the first, and after the first stops it
		// moves down to 2.
		Fx.Near(new Vector3(0, 2.5f, 0), second.transform.position);
		first.Stop();
		Engine.Step();
		Assert.False(first.gameObject.activeSelf);
		Fx.Near(new Vector3(0, 2, 0), second.transform.position);
	}
}
