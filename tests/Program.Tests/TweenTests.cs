/*
 * Checks components that move, turn, scale and recolour objects over time. Time is driven by
 * Engine.Step, one frame at a time, and Engine.Run, a span in seconds. Positions are compared with
 * Fx.Near within a tolerance. Runs of 0.5 then 0.55 seconds pass a one-second length, so the
 * second check sees the finished state.
 */
using UnityEngine;
using Xunit;

[Collection("engine")]
public class TweenTests
{
	[Fact]
	public void AMoveOfTwoUpOverASecondIsHalfwayAtHalfTimeAndThereAtTheEnd()
	{
		TestScene.Fresh();
		GameObject sign = new GameObject("Sign");
		sign.transform.position = new Vector3(1, 0, 0);
		PositionTweener tween = sign.AddComponent<PositionTweener>();
		// A linear curve from (1, 0, 0) with offset (0, 2, 0) should pass (1, 1, 0) at half time.
		TestScene.Set(tween, "_curve", AnimationCurve.Linear(0, 0, 1, 1));
		TestScene.Set(tween, "_targetOffset", new Vector3(0, 2, 0));
		TestScene.Set(tween, "_deactivateWhenDone", true);
		Engine.Step();

		tween.Show();
		Engine.Run(0.5f);
		Fx.Near(new Vector3(1, 1, 0), sign.transform.position, 0.05f);
		Engine.Run(0.55f);
		Fx.Near(new Vector3(1, 2, 0), sign.transform.position);
		// The tweener disables itself once the move is done.
		Assert.False(tween.enabled);

		// Hiding goes back down and puts the object away at the end.
		tween.Hide();
		Engine.Run(1.05f);
		Fx.Near(new Vector3(1, 0, 0), sign.transform.position);
		// Hide goes back to the start, and _deactivateWhenDone turns the object off at the end.
		Assert.False(sign.activeSelf);

		// The interpolator moves between two points the same way, eased or not.
		PositionInterpolator mover = new GameObject("Mover").AddComponent<PositionInterpolator>();
		mover.StartInterpolation(Vector3.zero, new Vector3(0, 2, 0), 1f);
		Engine.Run(0.5f);
		Fx.Near(new Vector3(0, 1, 0), mover.transform.position, 0.05f);
		Engine.Run(0.55f);
		Fx.Near(new Vector3(0, 2, 0), mover.transform.position);
		// The interpolator also disables itself when it arrives.
		Assert.False(mover.enabled);
		TestScene.Set(mover, "mode", PositionInterpolator.Mode.Smooth);
		mover.Interpolate(0.25f);
		// In Smooth mode 0.25 gives 3·0.25² − 2·0.25³ = 0.1875 − 0.03125 = 0.15625 of the 2-unit
		// move.
		Fx.Near(new Vector3(0, 2 * 0.15625f, 0), mover.transform.position);
	}

	[Fact]
	public void ARotatorTurnsAtItsSpeedAndACurveMoverFollowsItsCurve()
	{
		TestScene.Fresh();
		GameObject fan = new GameObject("Fan");
		ObjectRotator rotator = fan.AddComponent<ObjectRotator>();
		// 90 degrees a second around up.
		TestScene.Set(rotator, "_axes", new[] { new ObjectRotator.AxisData { speed = 90f, axis = Vector3.up } });
		GameObject buoy = new GameObject("Buoy");
		buoy.transform.position = new Vector3(0, 1, 0);
		ObjectCurveMover bob = buoy.AddComponent<ObjectCurveMover>();
		// The curve rises from 0 to 1 and falls back to 0 over two seconds.
		AnimationCurve wave = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1), new Keyframe(2, 0));
		TestScene.Set(bob, "_axes", new[] { new ObjectCurveMover.AxisData { dist = 0.5f, curve = wave, axis = Vector3.up } });

		for (int i = 0; i < 60; i++) Engine.Step();
		// 60 frames bring the turn to 90 degrees, so forward goes from +z to +x.
		Assert.Equal(90f, Quaternion.Angle(Quaternion.identity, fan.transform.rotation), 1);
		Fx.Near(Vector3.right, fan.transform.forward, 0.02f);
		// At the curve's peak, 0.5 × 1 is added to the start y of 1, giving 1.5.
		Assert.Equal(1.5f, buoy.transform.position.y, 1);
		// Disabled and enabled again, the rotator starts over from where it began.
		rotator.enabled = false;
		rotator.enabled = true;
		Engine.Step();
		// Re-enabled, the rotator starts from identity, so one frame later the angle is only about
		// 2 degrees, not about 92.
		Assert.InRange(Quaternion.Angle(Quaternion.identity, fan.transform.rotation), 1f, 3f);
		// The curve mover wraps at the end of its curve.
		Engine.Run(1f);
		// About two seconds in, the curve is back at 0, so y returns to 1.
		Assert.Equal(1f, buoy.transform.position.y, 1);
	}

	[Fact]
	public void ARoomEventPlaysATransformerInAndAnUnfireHalfwayBackTurnsAroundOnTheNextFire()
	{
		TestScene.Fresh();
		LevelRoom room = RoomScene.Room(RoomScene.Level(), "Room", Vector3.zero);
		GameObject gate = RoomScene.Obj(room, "Gate", Vector3.zero);
		var parts = new ObjectTransformerBase[] {
			EntityScene.Add<ObjectTransformerMove>(gate, "_offset", new Vector3(0, 2, 0)),
			EntityScene.Add<ObjectTransformerRotate>(gate, "_angle", 90f),
			EntityScene.Add<ObjectTransformerScale>(gate, "_scale", new Vector3(2, 2, 2)) };
		// The transformer runs its three parts together over one second.
		ObjectTransformer transformer = EntityScene.Add<ObjectTransformer>(gate, "_length", 1f, "_realTransformers", parts);
		DummyTrigger trigger = EntityScene.Add<DummyTrigger>(gate, "_targets", new RoomAction[0]);
		// The observer links the trigger's fire and unfire to the transformer.
		EntityScene.Add<ObjectTransformEventObserver>(gate, "_trigger", trigger, "_transformer", transformer);
		gate.SetActive(true);
		room.Activate();

		trigger.Fire();
		Engine.Run(0.5f);
		Fx.Near(new Vector3(0, 1, 0), gate.transform.position, 0.05f);
		// Halfway through, the 90-degree turn is at 45 and the scale from 1 to 2 is at 1.5.
		Assert.Equal(45f, Quaternion.Angle(Quaternion.identity, gate.transform.rotation), 0);
		Fx.Near(new Vector3(1.5f, 1.5f, 1.5f), gate.transform.localScale, 0.05f);
		Engine.Run(0.55f);
		Fx.Near(new Vector3(0, 2, 0), gate.transform.position);
		Fx.Near(Vector3.right, gate.transform.forward);
		Fx.Near(new Vector3(2, 2, 2), gate.transform.localScale);
		Assert.False(transformer.enabled);

		trigger.Unfire();
		Engine.Run(0.5f);
		Fx.Near(new Vector3(0, 1, 0), gate.transform.position, 0.05f);
		Fx.Near(new Vector3(1.5f, 1.5f, 1.5f), gate.transform.localScale, 0.05f);
		// Fire comes while the unfire is halfway back.
		trigger.Fire();
		Engine.Run(0.6f);
		// The end is reached within 0.6 seconds, less than the full second, so play turned around
		// from the halfway point instead of restarting.
		Fx.Near(new Vector3(0, 2, 0), gate.transform.position);
		Fx.Near(Vector3.right, gate.transform.forward);
		Assert.False(transformer.enabled);
	}

	[Fact]
	public void AMoverEffectCarriesItsObjectToItsNamedTargetAlongItsArcAndPutsItAway()
	{
		TestScene.Fresh();
		SimpleObject orb = Fx.Prefab<SimpleObject>("Orb");
		new GameObject("Goal").transform.position = new Vector3(4, 0, 0);
		// With randVal fixed at 1 and no random rotation, the arc adds exactly the curve's value
		// along up: 1 at half time.
		var arc = new ObjectMoverEffect.OffsetCurve { axis = Vector3.up, randRot = new Range(0, 0), randVal = new Range(1, 1),
			curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0)) };
		// _time 1 to 1 fixes the trip at one second, with a linear path toward Goal at x 4.
		ObjectMoverEffect carry = Fx.Prefab<ObjectMoverEffect>("Carry", "_namedTarget", "Goal", "_object", orb, "_time", new Range(1, 1),
			"_posCurve", AnimationCurve.Linear(0, 0, 1, 1), "_curves", new[] { arc });
		Engine.Step();

		EffectFactory.Instance.PlayQuickEffect(carry, Vector3.zero, null);
		SimpleObject carried = GeneralObjectFactory.Instance.GetComponentInChildren<SimpleObject>();
		Assert.Equal(Vector3.zero, carried.transform.position);
		Engine.Run(0.5f);
		// At half time the linear path is at (2, 0, 0), and the arc lifts it to (2, 1, 0).
		Fx.Near(new Vector3(2, 1, 0), carried.transform.position, 0.1f);
		Engine.Run(0.55f);
		// After the trip the orb is put away.
		Assert.False(carried.gameObject.activeSelf);
	}

	[Fact]
	public void TweenersAndInterpolatorsBlendColoursScalesAndLights()
	{
		TestScene.Fresh();
		GameObject box = new GameObject("Box");
		box.transform.localScale = new Vector3(2, 2, 2);
		ScaleTweener grow = box.AddComponent<ScaleTweener>();
		TestScene.Set(grow, "_inTime", 0.5f);
		Renderer fader = new GameObject("Fade").AddComponent<MeshRenderer>();
		fader.sharedMaterial = new Material((Shader)null);
		fader.gameObject.SetActive(false);
		FadeTweener fade = fader.gameObject.AddComponent<FadeTweener>();
		TestScene.Set(fade, "_renderer", fader);
		TestScene.Set(fade, "_startHidden", false);
		fade.SetColors(Color.black, Color.white);
		fader.gameObject.SetActive(true);
		Engine.Step();

		grow.Show();
		// Right after Show the scale starts at 0.02, one hundredth of the full 2.
		Fx.Near(new Vector3(0.02f, 0.02f, 0.02f), box.transform.localScale);
		Engine.Run(0.55f);
		Fx.Near(new Vector3(2, 2, 2), box.transform.localScale);
		fade.ForceUpdate(0.25f, 0f, true);
		// A quarter of the way from black to white puts green at 0.25.
		Assert.Equal(0.25f, fader.material.color.g, 3);

		// An interpolator tree: the light blends toward its base colour while its child recolours a renderer.
		Light sun = new GameObject("Sun").AddComponent<Light>();
		sun.type = LightType.Directional;
		sun.color = Color.white;
		GameObject tree = new GameObject("Dusk");
		tree.SetActive(false);
		LightInterpolator toBase = tree.AddComponent<LightInterpolator>();
		ColorInterpolator tint = new GameObject("Tint").AddComponent<ColorInterpolator>();
		MeshRenderer glass = tint.gameObject.AddComponent<MeshRenderer>();
		glass.sharedMaterial = new Material((Shader)null);
		TestScene.Set(tint, "_renderer", glass);
		TestScene.Set(tint, "_to", Color.red);
		TestScene.Set(toBase, "_children", new GeneralInterpolator[] { tint });
		tree.SetActive(true);
		sun.color = Color.blue;
		// The sun is blue, and its base colour is the white it had when the tree woke.
		toBase.StartInterpolation(true);
		toBase.Interpolate(0.5f);
		// Half-way from blue to white is (0.5, 0.5, 1).
		Assert.Equal(new Color(0.5f, 0.5f, 1f, 1f), sun.color);
		// The child recolours its renderer at the same fraction, here reading (0.5, 0, 0).
		Assert.Equal(new Color(0.5f, 0f, 0f, 1f), glass.material.color);
		toBase.FinishInterpolation(true, false);
		Assert.Equal(Color.white, sun.color);
		Assert.False(tree.activeSelf);
		// Finishing sets the base colour and turns off the tree and its child.
		Assert.False(tint.gameObject.activeSelf);
	}

	/// <summary>An object with an animation of one-second clips and an entity animator over it.</summary>
	static EntityAnimator Animated(string name, params string[] clips)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		// Every clip is one second long, so normalized time equals seconds.
		AnimationClip[] list = System.Array.ConvertAll(clips, c => new AnimationClip { name = c, length = 1f });
		EntityScene.Add<Animation>(go, "_animations", list, "playAutomatically", false);
		EntityAnimator anim = EntityScene.Add<EntityAnimator>(go, "_anims", new EntityAnimator.AnimationData[0]);
		go.SetActive(true);
		return anim;
	}

	[Fact]
	public void AnimationHelpersStartPhaseShowAndPauseTheirAnimations()
	{
		TestScene.Fresh();
		EntityAnimator wheel = Animated("Wheel", "spin");
		GameObject starter = new GameObject("Starter");
		starter.SetActive(false);
		EntityScene.Add<AnimationStarter>(starter, "_animator", wheel, "_anim", "spin");
		starter.SetActive(true);

		// A phase taken from the position: x 2.3 gives 0.3 for every clip.
		GameObject flag = new GameObject("Flag");
		flag.SetActive(false);
		flag.transform.position = new Vector3(2.3f, 0, 0);
		Animation wave = EntityScene.Add<Animation>(flag, "_animations", new[] { new AnimationClip { name = "wave", length = 1f } }, "playAutomatically", false);
		EntityScene.Add<AnimationRandomizer>(flag, "_posScale", new Vector3(1, 0, 0));
		EntityScene.Add<PausableAnimation>(flag);
		flag.SetActive(true);

		EntityAnimator bird = Animated("Bird", "peck");
		GameObject birds = new GameObject("Birds");
		birds.SetActive(false);
		// The bird waits 0.2 seconds, so it is still off after one frame and on, pecking, after
		// 0.25 more seconds.
		EntityScene.Add<RandomAnimObject>(birds, "_time", new Range(0.2f, 0.2f),
			"_data", new[] { new RandomAnimObject.Data { animator = bird, anim = "peck" } });
		birds.SetActive(true);
		Engine.Step();

		Assert.True(wheel.IsPlaying);
		Assert.True(wheel.GetComponent<Animation>().IsPlaying("spin"));
		Assert.Equal(0.3f, wave["wave"].normalizedTime, 3);
		Assert.False(bird.gameObject.activeSelf);
		Engine.Run(0.25f);
		Assert.True(bird.gameObject.activeSelf);
		Assert.True(bird.GetComponent<Animation>().IsPlaying("peck"));

		// Pausing the game stops the animation where it is; the release lets it go on.
		wave.Play("wave");
		wave["wave"].speed = 2f;
		ObjectUpdater.PauseTag pause = ObjectUpdater.Instance.RequestPause();
		// A pause request sets the clip's speed to 0 at once.
		Assert.Equal(0f, wave["wave"].speed);
		pause.Release();
		// Releasing the pause gives back the speed of 2 set before it.
		Assert.Equal(2f, wave["wave"].speed);
	}
}
