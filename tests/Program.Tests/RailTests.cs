/*
 * Checks rail travel in a bare test scene. Each test builds straight pieces and a traveller on a
 * cart. It runs the engine a set number of steps, then checks where the cart is and which Bell
 * methods ran. A traveller's named events reach Bell through BetterEvent entries that name Bell's
 * private methods as strings, and Bell's list keeps the calls in order.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static EntityScene;
using static TestScene;

[Collection("engine")]
public class RailTests
{
	/// <summary>What a rail's named event calls in the scene: it notes each call.</summary>
	public class Bell : MonoBehaviour
	{
		public List<string> rung = new List<string>();
		void RingHalf() { rung.Add("half"); }
		void RingEnd() { rung.Add("end"); }
		void Stopped() { rung.Add("stop"); }
	}

	static Transform Point(Transform parent, string name, Vector3 pos, Vector3 forward)
	{
		Transform t = new GameObject(name).transform;
		t.SetParent(parent, false);
		t.position = pos;
		t.forward = forward;
		return t;
	}

	/// <summary>
	/// The object stays inactive while Add sets the end points and events, so Unity runs no Awake
	/// or OnEnable on the piece before those fields exist. Start and End share one direction, which
	/// makes each piece straight, and the caller activates it after any linking.
	/// </summary>
	static RailPiece Piece(string name, Vector3 from, Vector3 to, params RailPiece.PosEvent[] events)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.transform.position = from;
		Vector3 dir = (to - from).normalized;
		Add<RailPiece>(go, "_start", Point(go.transform, "Start", from, dir), "_end", Point(go.transform, "End", to, dir), "_events", events);
		return go.GetComponent<RailPiece>();
	}

	static BetterEvent Calls(Bell bell, string method)
	{
		var e = new BetterEvent();
		// The method is named by string, so renaming RingHalf, RingEnd or Stopped in Bell leaves
		// the event pointing at a name that is no longer there.
		e.SetData(new[] { new BetterEvent.Data { target = bell, method = method } });
		return e;
	}

	[Fact]
	public void ATravellerFollowsItsChainTurnsBackAtTheEndAndSendsItsNamedEvents()
	{
		TestScene.Fresh();
		RailPiece a = Piece("A", Vector3.zero, new Vector3(4, 0, 0), new RailPiece.PosEvent { t = 0.5f, eventName = "half" });
		RailPiece b = Piece("B", new Vector3(4, 0, 0), new Vector3(4, 0, 4), new RailPiece.PosEvent { t = 0.75f, eventName = "end", flip = true });
		// The two pieces are linked both ways while still inactive, and only then activated.
		TestScene.Set(a, "_next", b);
		TestScene.Set(b, "_prev", a);
		a.gameObject.SetActive(true);
		b.gameObject.SetActive(true);
		Bell bell = new GameObject("Bell").AddComponent<Bell>();
		GameObject cart = new GameObject("Cart");
		cart.SetActive(false);
		Add<RailTraveller>(cart, "_speed", 1f, "_stopOnObstacle", false,
			"_namedEvents", new[] { new RailTraveller.NamedEvent { eventName = "half", _event = Calls(bell, "RingHalf") },
				new RailTraveller.NamedEvent { eventName = "end", _event = Calls(bell, "RingEnd") } });
		cart.SetActive(true);
		Steps(2);

		// After 32 steps in all, the cart is near x 2, the t 0.5 point of A. It has passed only
		// the "half" event and still faces along A.
		Steps(30);
		Assert.InRange(cart.transform.position.x, 1.8f, 2.2f);
		Assert.Equal(new[] { "half" }, bell.rung);
		Assert.Equal(1f, cart.transform.forward.x, 3);
		Steps(45);
		Assert.Equal(4f, cart.transform.position.x, 3);
		Assert.InRange(cart.transform.position.z, 0.8f, 1.2f);
		Assert.Equal(1f, cart.transform.forward.z, 3);
		Steps(60);
		Assert.Equal(new[] { "half", "end" }, bell.rung);
		Assert.Equal(4f, cart.transform.position.x, 3);
		Assert.InRange(cart.transform.position.z, 2.6f, 3.4f);
		// These 25 steps bring no new call. The second "end" comes within the next 15, with the
		// cart by then heading along negative z, back toward A.
		Steps(25);
		Assert.Equal(2, bell.rung.Count);
		Steps(15);
		Assert.Equal(new[] { "half", "end", "end" }, bell.rung);
		Assert.InRange(cart.transform.position.z, 0.2f, 0.8f);
		Assert.Equal(-1f, cart.transform.forward.z, 3);
	}

	[Fact]
	public void ATravellerStopsBeforeAnObstacleAndOneNotReversingStopsAtTheEnd()
	{
		TestScene.Fresh();
		BCScene.World();
		RailPiece a = Piece("A", Vector3.zero, new Vector3(4, 0, 0));
		a.gameObject.SetActive(true);
		RailPiece b = Piece("B", new Vector3(0, 0, 5), new Vector3(4, 0, 5));
		b.gameObject.SetActive(true);
		// The rock is on the wall layer both carts trace and sits on A ahead of the first cart,
		// while B runs 5 units away along z with nothing in its way.
		BCScene.Box("Rock", new Vector3(3, 0, 0), new Vector3(0.5f, 0.5f, 0.5f), BCScene.WallLayer);
		Bell bell = new GameObject("Bell").AddComponent<Bell>();
		RailTraveller Cart(Vector3 pos, bool reverse)
		{
			GameObject cart = new GameObject("Cart");
			cart.SetActive(false);
			cart.transform.position = pos;
			RailTraveller t = Add<RailTraveller>(cart, "_speed", 1f, "_reverseOnEnd", reverse, "_traceLayer", (LayerMask)(1 << BCScene.WallLayer),
				"_traceSize", new Vector3(0.5f, 0.5f, 0.5f), "_onStop", Calls(bell, "Stopped"));
			cart.SetActive(true);
			return t;
		}
		// The blocked cart would reverse at an end, so only the rock stops it. The free cart does
		// not reverse and stops at x 4, B's end. Each stop calls Stopped once, giving two "stop"
		// entries.
		RailTraveller blocked = Cart(Vector3.zero, true);
		RailTraveller free = Cart(new Vector3(0, 0, 5), false);

		Steps(90);
		Assert.InRange(blocked.transform.position.x, 2f, 2.3f);
		Assert.Equal(4f, free.transform.position.x, 3);
		Assert.Equal(new[] { "stop", "stop" }, bell.rung);
	}
}
