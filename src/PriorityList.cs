/*
 * Keeps values sorted by ascending integer priority in a growable array of prio/value pairs,
 * storing values as object and casting them back to T on read. Add inserts before the first entry
 * with a strictly higher priority, so equal priorities keep their insertion order.
 */
using UnityEngine;

public struct PriorityListValueUnitySucks {
	public int      prio;
	public object	value;

	public PriorityListValueUnitySucks(int prio, object value) {
		this.prio = prio;
		this.value = value;
	}
};

public class PriorityList<T> {
	private int size;
	private PriorityListValueUnitySucks[] values = new PriorityListValueUnitySucks[1];

	public PriorityList() {}

	public PriorityList(int capacity) {
		this.values = new PriorityListValueUnitySucks[capacity];
		this.size = 0;
	}

	private void Grow(int newsize) {
		System.Array.Resize(ref values, newsize);
	}

	private void InsertAt(int index, PriorityListValueUnitySucks value) {
		// Grows before the array fills: capacity 1 with size 0 already grows to (1+1)*2 = 4.
		if (size + 1 >= values.Length) {
			Grow((values.Length + 1) * 2);
		}
		System.Array.Copy(values, index, values, index + 1, size-index);
		values[index] = value;
		size++;
	}

	private void Add(PriorityListValueUnitySucks value) {
		if (size + 1 >= values.Length) {
			Grow((values.Length + 1) * 2);
		}
		values[size++] = value;
	}

	public void Add(int prio, T value) {
		// Linear scan, so adding costs time proportional to Count.
		for (int i = 0; i < size; ++i) {
			if (this.values[i].prio > prio) {
				this.InsertAt(i, new PriorityListValueUnitySucks(prio, value));
				return;
			}
		}
		this.Add(new PriorityListValueUnitySucks(prio, value));
	}
    
    public int Count { get { return size; } }

	/// <summary>
	/// Later entries shift left by one; the slot past the new size is left as it was.
	/// </summary>
	public void RemoveAt(int index) {
		if (index+1 < size) {
			System.Array.Copy(values, index+1, values, index, size-index-1);
		}
        size--;
	}
	
	public void Clear() {
		size = 0;
	}
	
	public T this[int key] {
		get { return (T)values[key].value; }
		// The pair is a struct, so it is copied, changed and written back.
		set { PriorityListValueUnitySucks n = values[key]; n.value = value; values[key] = n; }
	}
}
