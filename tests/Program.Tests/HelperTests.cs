/*
 * Exercises small standalone components: a parent change listener, position tags looked up by
 * name, a colour broadcaster, a sorting order setter, a shadow projector that follows a target,
 * and state-variable listeners on an entity. The first test builds each piece with new GameObject,
 * often kept inactive until its private fields are set so the component wakes with them. The
 * second builds a chest through EntityScene.Make, adding the listeners in its setup callback. It
 * then flips variables with SetStateVariable and checks the lid, the layer and the damage taken.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class HelperTests
{
	[Fact]
	public void SmallHelpersPlacedInASceneDoWhatTheySay()
	{
		TestScene.Fresh();
		// A parent change is told once, on the next frame.
		GameObject box = new GameObject("Box");
		ParentChangeListener listener = box.AddComponent<ParentChangeListener>();
		List<Transform> told = new List<Transform>();
		listener.OnParentChange += (t, p) => told.Add(p);
		Transform shelf = new GameObject("Shelf").transform;
		box.transform.parent = shelf;
		Engine.Step();
		// Both steps run and the shelf is still listed once, so the change is not reported again.
		Engine.Step();
		Assert.Equal(new[] { shelf }, told);

		// Tags are found by name while enabled.
		GameObject spot = new GameObject("Spot");
		// Kept inactive while _name is set, so the tag is named before it is enabled.
		spot.SetActive(false);
		TestScene.Set(spot.AddComponent<PosTag>(), "_name", "door");
		spot.SetActive(true);
		spot.transform.position = new Vector3(1, 2, 3);
		Assert.Equal(new Vector3(1, 2, 3), Assert.Single(PosTag.GetTagsByName("door")).Pos);
		// Given a list of two nulls, it returns a single entry and does not keep the nulls.
		List<PosTag> list = PosTag.UpdateTagList("door", new List<PosTag> { null, null });
		Assert.Single(list);
		spot.SetActive(false);
		Assert.Empty(PosTag.GetTagsByName("door"));

		// One colour goes to every listed text and sprite; a sorting order is set on waking.
		TextMesh text = new GameObject("Text").AddComponent<TextMesh>();
		SpriteRenderer sprite = new GameObject("Sprite").AddComponent<SpriteRenderer>();
		ColorTarget target = new GameObject("Target").AddComponent<ColorTarget>();
		// The null in _texts shows that SetColor skips empty slots.
		TestScene.Set(target, "_texts", new[] { text, null });
		TestScene.Set(target, "_sprites", new[] { sprite });
		target.SetColor(Color.green);
		Assert.Equal(Color.green, text.color);
		Assert.Equal(Color.green, sprite.color);
		GameObject sign = new GameObject("Sign");
		sign.SetActive(false);
		MeshRenderer r = sign.AddComponent<MeshRenderer>();
		TestScene.Set(sign.AddComponent<SortingLayerSetter>(), "_order", 7);
		sign.SetActive(true);
		Assert.Equal(7, r.sortingOrder);

		// A shadow projector keeps its offset from its target, sizes by the target's tilt and hides with it.
		Transform board = new GameObject("Board").transform;
		Transform rig = new GameObject("ShadowRig").transform;
		rig.rotation = Quaternion.Euler(90, 0, 0);
		GameObject shadow = new GameObject("Shadow");
		shadow.SetActive(false);
		shadow.transform.SetParent(rig, false);
		shadow.transform.position = new Vector3(0, 5, 0);
		Projector proj = shadow.AddComponent<Projector>();
		Minigames.Snowboard.FollowProjector follow = shadow.AddComponent<Minigames.Snowboard.FollowProjector>();
		TestScene.Set(follow, "_target", board);
		TestScene.Set(follow, "_proj", proj);
		shadow.SetActive(true);
		board.position = new Vector3(3, 1, 0);
		Engine.Step();
		// The shadow started 5 above the board's first place at the origin, so with the board at
		// (3, 1, 0) it sits at (3, 6, 0).
		Fx.Near(new Vector3(3, 6, 0), shadow.transform.position);
		// Looking straight along the board's up, it keeps about a tenth of its size; tilted 60 degrees, about three quarters.
		Assert.Equal(1.09f, proj.orthographicSize, 2);
		board.rotation = Quaternion.Euler(0, 0, 60);
		Engine.Step();
		Assert.Equal(7.36f, proj.orthographicSize, 2);
		board.gameObject.SetActive(false);
		Engine.Step();
		Assert.False(shadow.activeSelf);
	}

	[Fact]
	public void VariableListenersSwitchObjectsLayersAndHitsWithTheirEntitysVariables()
	{
		TestScene.Fresh();
		EntityScene.Room();
		GameObject door = null;
		// door is captured from the setup callback so the test can check the lid that the disable
		// listener controls.
		Entity chest = EntityScene.Make("Chest", Vector3.zero, 5, go =>
		{
			door = new GameObject("Lid");
			door.transform.SetParent(go.transform, false);
			EntityScene.Add<VarListenerDisable>(go, "_var", "open", "_targetValue", 1,
				"_compsToDisable", new MonoBehaviour[0], "_compsToEnable", new MonoBehaviour[0],
				"_objectsToDisable", new[] { door }, "_objectsToEnable", new GameObject[0],
				"_objRefsToDisable", new string[0], "_objRefsToEnable", new string[0]);
			EntityScene.Add<VarListenerChangeLayer>(go, "_var", "ghost", "_targetValue", 1, "_target", go, "_layer", (LayerMask)(1 << 12));
			EntityScene.Add<VarListenerHitDisable>(go, "_var", "shield", "_targetValue", 1);
		});
		Killable life = chest.GetComponent<Killable>();

		chest.SetStateVariable("open", 1);
		Assert.False(door.activeSelf);
		chest.SetStateVariable("open", 0);
		Assert.True(door.activeSelf);

		int layer = chest.gameObject.layer;
		chest.SetStateVariable("ghost", 1);
		Assert.Equal(12, chest.gameObject.layer);
		// Any value other than the target, here 2, puts the earlier layer back.
		chest.SetStateVariable("ghost", 2);
		Assert.Equal(layer, chest.gameObject.layer);

		chest.SetStateVariable("shield", 1);
		// While shield holds its target value, a hit of 2 leaves all 5 HP; once it is cleared, the
		// same hit brings the chest to 3.
		EntityScene.Hit(chest, 2);
		Assert.Equal(5f, life.CurrentHp);
		chest.SetStateVariable("shield", 0);
		EntityScene.Hit(chest, 2);
		Assert.Equal(3f, life.CurrentHp);
	}
}
