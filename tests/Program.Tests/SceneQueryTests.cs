/*
 * Exercises the physics queries over small scenes built with the BCScene helpers and stepped once
 * before querying. The tests cover finding floor points, sphere and box overlaps, ray and sphere
 * casts whose t is the fraction of the from-to segment, layer masks and trigger filtering, cone
 * traces and the space hash's cell bounds. Names sorts collider names, so results compare without
 * regard to order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static BCScene;

[Collection("engine")]
public class SceneQueryTests
{
	static string Names(IEnumerable<BC_Collider> cols)
	{
		return string.Join(",", cols.Select(c => c.name).OrderBy(n => n));
	}

	[Fact]
	public void QueriesFindTheFloorUnderAPositionWhatASphereOverlapsAndWhereARayHits()
	{
		TestScene.Fresh();
		World();
		BC_ColliderAABB floor = Floor();
		Box("Wall", new Vector3(3, 1, 0), new Vector3(0.5f, 1, 2), WallLayer);
		Ball("Ball", new Vector3(0, 0.5f, 3), 1 << FloorLayer);
		Engine.Step();

		Vector3 point;
		// The floor top is at y 0, so a point over the floor drops to y 0; at x 12 the position
		// lies off the floor, the search fails and the input point comes back unchanged.
		Assert.True(PhysicsUtility.GetFloorPoint(new Vector3(9, 2, -9), 0.5f, 5, 1 << FloorLayer, out point));
		Assert.Equal(new Vector3(9, 0, -9), point);
		Assert.False(PhysicsUtility.GetFloorPoint(new Vector3(12, 2, 0), 0.5f, 5, 1 << FloorLayer, out point));
		Assert.Equal(new Vector3(12, 2, 0), point);

		// The wall spans x 2.5 to 3.5 and the sphere reaches x 2.7, while its bottom at y -0.3
		// dips below the floor top, so both overlap.
		Assert.Equal("Floor,Wall", Names(PhysicsUtility.OverlapSphere(new Vector3(2.2f, 0.2f, 0), 0.5f)));
		Assert.Equal("Wall", Names(PhysicsUtility.OverlapSphere(new Vector3(2.2f, 0.2f, 0), 0.5f, 1 << WallLayer)));
		// At y 1 a sphere of radius 0.2 reaches down to 0.8, inside the ball but clear of the
		// floor.
		Assert.Equal("Ball", Names(PhysicsUtility.OverlapSphere(new Vector3(0, 1, 3), 0.2f)));
		// A box is given by its full size.
		Assert.Equal("Wall", Names(PhysicsUtility.OverlapBox(new Vector3(2.2f, 1, 0), Vector3.one, 1 << WallLayer)));
		// A unit box at x 1.8 spans x 1.3 to 2.3, short of the wall, and y 0.5 to 1.5, above the
		// floor.
		Assert.Empty(PhysicsUtility.OverlapBox(new Vector3(1.8f, 1, 0), Vector3.one));
		Assert.False(PhysicsUtility.CheckSphere(new Vector3(0, 5, 0), 1));

		BC_TraceHit hit;
		// The ray runs 10 units down from y 5, so it meets the floor top at y 0 halfway along,
		// giving t 0.5.
		Assert.True(BC_Tracing.Instance.RayCast(new Vector3(1, 5, 1), new Vector3(1, -5, 1), out hit));
		Assert.Same(floor, hit.collider);
		Assert.Equal(0.5f, hit.t, 4);
		Assert.Equal(new Vector3(1, 0, 1), hit.point);
		Assert.Equal(Vector3.down, hit.normal);
	}

	[Fact]
	public void RaysReportTheNearestHitOrEveryHitWithTheirDistancesAndMasksAndTriggersFilterThem()
	{
		TestScene.Fresh();
		World();
		Box("Near", new Vector3(3, 1, 0), new Vector3(0.5f, 1, 1), WallLayer);
		Box("Far", new Vector3(6, 1, 0), new Vector3(0.5f, 1, 1), FloorLayer);
		Box("Trigger", new Vector3(8, 1, 0), new Vector3(0.5f, 1, 1), TriggerLayer, trigger: true);
		Engine.Step();
		Vector3 from = new Vector3(0, 1, 0), to = new Vector3(10, 1, 0);

		BC_TraceHit hit;
		Assert.True(BC_Tracing.Instance.RayCast(from, to, out hit));
		Assert.Equal("Near", hit.collider.name);
		// Along the 10-unit ray the near box's face at x 2.5 gives t 0.25; the far face at 5.5
		// gives 0.55 and the trigger's at 7.5 gives 0.75.
		Assert.Equal(0.25f, hit.t, 4);
		Assert.True(BC_Tracing.Instance.RayCast(from, to, out hit, 1 << FloorLayer));
		Assert.Equal("Far", hit.collider.name);
		Assert.Equal(0.55f, hit.t, 4);
		// Triggers are skipped even when their layer is in the mask unless the last argument is
		// true.
		Assert.False(BC_Tracing.Instance.RayCast(from, to, out hit, 1 << TriggerLayer));
		Assert.True(BC_Tracing.Instance.RayCast(from, to, out hit, 1 << TriggerLayer, true));
		Assert.Equal(0.75f, hit.t, 4);

		// A mask of -1 takes every layer, and true lets triggers in as well.
		List<BC_TraceHit> all = PhysicsUtility.RaycastAll(from, to, -1, true);
		Assert.Equal("Near:0.25 Far:0.55 Trigger:0.75", string.Join(" ", all.OrderBy(h => h.t).Select(h => h.collider.name + ":" + h.t.ToString("0.00"))));
		// A sphere of radius 0.5 meets each box half a unit sooner.
		List<BC_TraceHit> swept = PhysicsUtility.SphereCastAll(from, to, 0.5f, ~(1 << FloorLayer));
		// The mask drops the far box and the trigger is left out, so only the near box is hit, at
		// x 2.0 for a sphere of radius 0.5, which gives t 0.20.
		Assert.Equal("Near:0.20", string.Join(" ", swept.Select(h => h.collider.name + ":" + h.t.ToString("0.00"))));

		// A cone looking along +x from the origin reaches what lies within its radius and angle.
		Assert.Equal("Near", Names(PhysicsUtility.ConeTraceAll(from, Vector3.right, 4, 0.7f).Select(h => h.collider)));
		Assert.Empty(PhysicsUtility.ConeTraceAll(from, Vector3.left, 4, 0.7f));
	}

	[Fact]
	public void TheSpaceHashFindsAColliderFromEveryCellItSpans()
	{
		BC_SpaceHash.HashKey min, max;
		// The bounds run from (0,2,0) to (4,6,4), and the test expects those corners to fall in
		// cells (0,0,0) and (1,1,1).
		BC_SpaceHash.GetKeyBounds(new Bounds(new Vector3(2, 4, 2), new Vector3(4, 4, 4)), out min, out max);
		Assert.Equal(new BC_SpaceHash.HashKey(0, 0, 0), min);
		Assert.Equal(new BC_SpaceHash.HashKey(1, 1, 1), max);

		TestScene.Fresh();
		World();
		// The box spans x -9 to 9 with its top at y 0.5, so a sphere at y 0.6 with radius 0.2
		// touches it along its whole length.
		Box("Long", new Vector3(0, 0, 0), new Vector3(9, 0.5f, 0.5f), WallLayer);
		Engine.Step();
		for (float x = -8.5f; x < 9; x += 1f)
		{
			Assert.True(PhysicsUtility.CheckSphere(new Vector3(x, 0.6f, 0), 0.2f), "at " + x);
		}
		// At x 9.5 the sphere reaches only to 9.3, past the box's end at 9.
		Assert.False(PhysicsUtility.CheckSphere(new Vector3(9.5f, 0.6f, 0), 0.2f));
	}
}
