/*
 * Tests for the update loop: layered pause requests and their listeners, pause tags that count and
 * release once, updates that throw or change the updatable set mid-pass, and slow-motion time
 * scaling. Each test calls TestScene.Fresh, builds objects through the helpers here or BCScene,
 * advances time with Engine.Run or Engine.Step, then asserts on the shared ObjectUpdater,
 * TimeScaler and Time state. The "engine" collection makes xUnit run these tests one after
 * another, since they share that state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static BCScene;

[Collection("engine")]
public class UpdateLoopTests
{
	/// <summary>A rigidbody prop that stops while the game is paused.</summary>
	static Rigidbody Prop(Vector3 velocity)
	{
		GameObject go = new GameObject("Prop");
		Rigidbody body = go.AddComponent<Rigidbody>();
		body.velocity = velocity;
		go.AddComponent<PhysicsObject>();
		return body;
	}

	/// <summary>A level clock whose updater runs in the given layer, one unit a second.</summary>
	static LevelTime Clock(UpdatableLayer layer)
	{
		GameObject go = new GameObject("Clock");
		// The object stays inactive while private fields are set, so the components' Awake and
		// OnEnable only run at activation, with the timer, layer and rate already in place.
		go.SetActive(false);
		LevelTime time = go.AddComponent<LevelTime>();
		TestScene.Set(time, "_timers", new[] { new LevelTime.TimerData { name = "day", wrapTime = 0 } });
		LevelTimeUpdater updater = go.AddComponent<LevelTimeUpdater>();
		TestScene.Set(updater, "_time", time);
		TestScene.Set(updater, "_timer", "day");
		TestScene.Set(updater, "_updateLayer", layer);
		// At 60 per minute the day timer gains one unit a second, so 0.5 s adds about 0.5, which
		// is what the check at 62 relies on.
		TestScene.Set(updater, "_hoursPerMinute", 60f);
		go.SetActive(true);
		return time;
	}

	[Fact]
	public void APauseRequestStopsUpdatesInItsLayerAndTellsItsListenersUntilReleased()
	{
		TestScene.Fresh();
		World();
		BC_Body ball = Ball("Ball", new Vector3(0, 10, 0), 0, gravity: true);
		Rigidbody prop = Prop(new Vector3(1, 2, 3));
		UpdatableLayer game = TestScene.Asset<UpdatableLayer>("Game");
		UpdatableLayer world = TestScene.Asset<UpdatableLayer>("World", "_parent", game);
		LevelTime clock = Clock(world);
		PauseTester tester = new GameObject("PauseTester").AddComponent<PauseTester>();
		Engine.Run(0.5f);

		// Pausing the game layer stops the clock below it; the physics in the root layer goes on.
		TestScene.Set(tester, "_layerToPause", game);
		TestScene.Set(tester, "_apply", true);
		// The step lets the tester act on its request before the baseline time and height are
		// read.
		Engine.Step();
		float day = clock.GetTime("day"), y = ball.transform.position.y;
		Engine.Run(0.5f);
		// World has game as its parent, so pausing game makes world report paused as well.
		Assert.True(ObjectUpdater.Instance.IsPaused(world));
		Assert.Equal(day, clock.GetTime("day"));
		Assert.True(ball.transform.position.y < y);
		TestScene.Set(tester, "_layerToUnpause", game);
		TestScene.Set(tester, "_apply", true);
		Engine.Run(0.5f);
		// 0.5 s at one unit a second gives about 0.5, and 0.45 leaves room for frame timing.
		Assert.True(clock.GetTime("day") > day + 0.45f);

		// Pausing the root stops everything and tells the listeners; the release resumes them.
		ObjectUpdater.PauseTag tag = ObjectUpdater.Instance.RequestPause();
		Assert.True(prop.isKinematic);
		y = ball.transform.position.y;
		day = clock.GetTime("day");
		// The velocity is zeroed while paused, yet 75 expects the old value back, so release
		// restores the velocity saved at pause.
		prop.velocity = Vector3.zero;
		Engine.Run(0.5f);
		Assert.Equal(y, ball.transform.position.y);
		Assert.Equal(day, clock.GetTime("day"));
		tag.Release();
		Assert.False(prop.isKinematic);
		Assert.Equal(new Vector3(1, 2, 3), prop.velocity);
		Engine.Step();
		Assert.True(ball.transform.position.y < y);
	}

	/// <summary>
	/// Test double that counts UpdateObject calls, records each PauseChanged argument in order and
	/// runs an optional hook inside its update; without a layer set, Layer returns null.
	/// </summary>
	class Counter : IUpdatable, IPauseListener
	{
		public UpdatableLayer layer;
		public int updates;
		public List<bool> told = new List<bool>();
		public Action onUpdate;
		public UpdatableLayer Layer { get { return layer; } }
		public void UpdateObject() { updates++; if (onUpdate != null) onUpdate(); }
		public void PauseChanged(bool pause) { told.Add(pause); }
	}

	[Fact]
	public void PauseTagsCountAndReleaseOnceAndAPausedParentStopsItsChildren()
	{
		TestScene.Fresh();
		UpdatableLayer parent = TestScene.Asset<UpdatableLayer>("Parent");
		UpdatableLayer child = TestScene.Asset<UpdatableLayer>("Child", "_parent", parent);
		var upper = new Counter { layer = parent };
		var lower = new Counter { layer = child };
		ObjectUpdater.Instance.AddUpdatable(upper);
		ObjectUpdater.Instance.AddUpdatable(lower);

		ObjectUpdater.PauseTag first = ObjectUpdater.Instance.RequestPause(parent);
		ObjectUpdater.PauseTag second = ObjectUpdater.Instance.RequestPause(parent);
		// Two tags hold the same layer, and releasing the first twice still leaves it paused, so a
		// tag counts only once.
		Engine.Step();
		first.Release();
		first.Release();
		Engine.Step();
		Assert.True(ObjectUpdater.Instance.IsPaused(parent));
		Assert.True(ObjectUpdater.Instance.IsPaused(child));
		Assert.Equal(0, upper.updates + lower.updates);
		second.Release();
		Engine.Step();

		Assert.False(ObjectUpdater.Instance.IsPaused(child));
		// Listeners hear true at the first request and false at the last release, not once per
		// tag.
		Assert.Equal(new[] { true, false }, upper.told);
		// Only a layer's own pause is told to its listeners.
		Assert.Empty(lower.told);
		// One update each, from the step after the last release.
		Assert.Equal(1, upper.updates);
		Assert.Equal(1, lower.updates);
	}

	[Fact]
	public void AnUpdateThatThrowsIsLoggedAndObjectsAddedOrRemovedMidPassWaitForTheNextPass()
	{
		TestScene.Fresh();
		var late = new Counter();
		var removed = new Counter();
		var thrower = new Counter { onUpdate = () => throw new InvalidOperationException("broken") };
		var changer = new Counter();
		changer.onUpdate = () =>
		{
			// The changer acts only on its first update, so late is added once.
			if (changer.updates > 1) return;
			ObjectUpdater.Instance.RemoveUpdatable(removed);
			ObjectUpdater.Instance.AddUpdatable(late);
		};
		ObjectUpdater.Instance.AddUpdatable(removed);
		ObjectUpdater.Instance.AddUpdatable(thrower);
		ObjectUpdater.Instance.AddUpdatable(changer);

		List<string> log = Logged(2);

		// The newest object runs first, so the removed one is dropped before its turn.
		Assert.Equal(0, removed.updates);
		Assert.Equal(1, late.updates);
		Assert.Equal(2, changer.updates);
		Assert.Equal(2, thrower.updates);
		Assert.Equal(2, log.FindAll(l => l.Contains("broken")).Count);
	}

	/// <summary>A slow-motion effect prefab as the effect data holds it, with no curve of its own.</summary>
	internal static TimeScaleEffect SlowMotion(float scale, float time, int prio)
	{
		GameObject go = new GameObject("SlowMotion");
		// It stays inactive like a prefab; the test only hands it to PlayQuickEffect.
		go.SetActive(false);
		TimeScaleEffect effect = go.AddComponent<TimeScaleEffect>();
		// An empty curve stands for no curve, so the default ease checked at 171 applies.
		TestScene.Set(effect, "_scaleCurve", new AnimationCurve());
		TestScene.Set(effect, "_timeScale", scale);
		TestScene.Set(effect, "_scaleTime", time);
		TestScene.Set(effect, "_scalePrio", prio);
		return effect;
	}

	[Fact]
	public void SlowMotionDropsTimeScaleAndEasesBackUnlessAHigherPriorityRuns()
	{
		TestScene.Fresh();
		EffectFactory.Instance.PlayQuickEffect(SlowMotion(0.2f, 1f, 1), Vector3.zero, null);
		Assert.Equal(0.2f, Time.timeScale);
		Engine.Run(0.5f);
		// Half way through: the ease 1 - (1 - 0.5)^2 = 0.75 of the drop is left.
		Assert.Equal(0.4f, Time.timeScale, 2);
		// Priority 0 is below the running 1, so the request is ignored and the scale stays put.
		TimeScaler.Instance.StartScale(0.5f, 1f, 0);
		Assert.Equal(0.4f, Time.timeScale, 2);
		Engine.Run(0.5f);
		// After the full second, one more step ends the ease at 1 and disables the scaler.
		Engine.Step();
		Assert.Equal(1f, Time.timeScale);
		Assert.False(TimeScaler.Instance.enabled);

		// An equal or higher priority replaces a running one, here with its own curve.
		TimeScaler.Instance.StartScale(0.5f, 2f, 0);
		// Both requests have priority 0, so the second replaces the first.
		TimeScaler.Instance.StartScale(0.1f, 1f, 0, AnimationCurve.Linear(0, 1, 1, 0));
		Assert.Equal(0.1f, Time.timeScale);
		Engine.Run(0.25f);
		// The linear curve falls from 1 to 0 over 1 s, so at 0.25 s it is 0.75 and the scale is 1
		// - 0.9 * 0.75 = 0.325, the same as 0.1 * 0.75 + 0.25.
		Assert.Equal(0.1f * 0.75f + 0.25f, Time.timeScale, 2);
	}
}
