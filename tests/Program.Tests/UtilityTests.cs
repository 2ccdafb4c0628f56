/*
 * Tests utility code: time formatting by pattern letters, pooled object reuse, priority list
 * order, list removal, and events that call methods by name.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class UtilityTests
{
	[Fact]
	public void TimesFormatByTheirFieldLetters()
	{
		// 3725.25 s is 1 h, 2 min and 5.25 s; capital letters pad to two digits, and S drops the
		// fraction.
		Assert.Equal("1:02:05", StringUtility.ConvertToTime(3725.25f, "h:M:S"));
		// A backslash makes the next letter literal, and q prints the fraction, 25 for .25.
		Assert.Equal("2m 5.25s", StringUtility.ConvertToTime(125.25f, "m\\m s.q\\s"));
		// The part from ! to ? is left out when the hours are zero, and it stays in for 3725 s.
		Assert.Equal("02:05", StringUtility.ConvertToTime(125f, "!h?:M:S"));
		Assert.Equal("1:02:05", StringUtility.ConvertToTime(3725f, "!h?:M:S"));
	}

	[Fact]
	public void PooledObjectsAreReusedOnceInactive()
	{
		TestScene.Fresh();
		var prefab = new GameObject("Spark").AddComponent<Light>();
		var pool = new ObjectPool<Light>();
		var made = new List<Light>();
		// OnInit runs once for each new instance with its source prefab, and 222 counts three of
		// them.
		pool.OnInit = (obj, from) => { Assert.Same(prefab, from); made.Add(obj); };

		Light a = pool.GetObject(prefab, new Vector3(1, 2, 3));
		Light b = pool.GetObject(prefab, Vector3.zero);
		Assert.NotSame(a, b);
		Assert.Equal(new Vector3(1, 2, 3), a.transform.position);
		Assert.True(pool.HasObject(prefab));

		a.gameObject.SetActive(false);
		Assert.Same(a, pool.GetObject(prefab, Vector3.zero));
		// The list excludes a, so the pool makes a new instance even though a is inactive.
		Assert.NotSame(a, pool.GetObject(prefab, Vector3.zero, new List<Light> { a }));
		Assert.Equal(3, made.Count);

		var holder = new PoolReferenceHolder(b);
		var reference = new PoolReference<Light>(holder);
		Assert.True(reference.IsValid);
		// IsValid follows the holder's flag live, not a copy taken at construction.
		holder.isValid = false;
		Assert.False(reference.IsValid);
	}

	class Target : MonoBehaviour
	{
		public List<string> calls = new List<string>();
		void Ring() { calls.Add("ring"); }
		public void Knock() { calls.Add("knock"); }
	}

	[Fact]
	public void ListsKeepTheirOrderAndEventsCallByName()
	{
		var prio = new PriorityList<string>();
		string[] names = { "e5", "a1", "f5", "c3", "g9", "b1", "d4" };
		// The priority is the name's digit, for example '5' - '0' = 5; equal priorities keep the
		// order they were added in, and RemoveAt(2) drops c3 from the sorted order.
		foreach (string n in names) prio.Add(n[1] - '0', n);
		prio.RemoveAt(2);
		var order = new List<string>();
		for (int i = 0; i < prio.Count; i++) order.Add(prio[i]);
		Assert.Equal(new[] { "a1", "b1", "d4", "e5", "f5", "g9" }, order);

		var list = new BetterList<int>();
		for (int i = 0; i < 5; i++) list.Add(i * 10);
		Assert.True(list.Remove(20));
		Assert.False(list.Remove(20));
		list.Clear();
		list.Add(7);
		Assert.Equal(-1, list.IndexOf(30));
		Assert.Equal(new[] { 7 }, list.ToArray());

		TestScene.Fresh();
		var target = new GameObject("Door").AddComponent<Target>();
		var ev = new BetterEvent();
		ev.SetData(new[] { new BetterEvent.Data { target = target, method = "Ring" }, new BetterEvent.Data { target = null, method = "Ring" },
			new BetterEvent.Data { target = target, method = "Missing" }, new BetterEvent.Data { target = target, method = "Knock" } });
		ev.Invoke();
		// The private Ring is still called, and the null-target and Missing entries are skipped
		// without throwing; the calls are expected as knock then ring.
		Assert.Equal(new[] { "knock", "ring" }, target.calls);
	}
}
