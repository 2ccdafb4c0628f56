/*
 * A growable list backed by a plain array that callers can read directly through FullArray. Count
 * is how many leading slots are in use, and Capacity is the array length. Add doubles the array
 * when it is full. Remove finds the first equal item and shifts the rest down. Clear and Remove
 * only lower Count, so slots past Count can still hold old items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// List that provides easy access to the buffer.
/// </summary>

public class BetterList<T>
{
	int currentSize = 0;
	/// <summary>
	/// Starts with room for two items before the first resize.
	/// </summary>
	T[] list = new T[2];

	public BetterList() {}

	public BetterList( IEnumerable<T> values )
	{
		var list = new List<T>(values);
		this.list = list.ToArray();
		// Count equals the array length here, so the next Add has to resize.
		this.currentSize = this.list.Length;
	}

	public int Count { get { return currentSize; } }

	public int Capacity { get { return list.Length; } }

	static void Copy( T[] from, T[] to, int len )
	{
		for ( int i = 0; i < len; i++ ) to[i] = from[i];
	}

	static void Copy( T[] from, int fstart, T[] to, int tstart, int len )
	{
		for ( int i = 0; i < len; i++ ) to[tstart+i] = from[fstart+i];
	}

	/// <summary>
	/// The search is limited to the live range, so old items past Count are never matched.
	/// </summary>
	public int IndexOf( T value ) { return Array.IndexOf(list, value, 0, currentSize); }

	public void Add( T value )
	{
		if ( currentSize < list.Length )
		{
			list[currentSize++] = value;
		}
		else
		{
			// Math.Max covers buffers of length 0 or 1: an empty constructor input gives length 0
			// → 2, and Free leaves length 1 → 2.
			Array.Resize( ref list, Math.Max( 2, list.Length * 2 ) );
			list[currentSize++] = value;
		}
	}

	void RemoveAt( int index )
	{
		if ( index+1 < currentSize )
		{
			// Moves the tail left by one slot. This is skipped when the last item is removed,
			// because only Count needs to drop.
			Array.Copy( list, index+1, list, index, currentSize-index-1 );
		}
		currentSize--;
	}

	public bool Remove( T value )
	{
		int index = IndexOf(value);
		if ( index != -1 )
		{
			RemoveAt(index);
			return true;
		}
		else
		{
			return false;
		}
	}

	public void Clear()
	{
		currentSize = 0;
	}

	public void Free()
	{
		list = new T[1];
		currentSize = 0;
	}

	public void CopyTo( T[] array )
	{
		Array.Copy( list, array, currentSize );
	}

	public T[] ToArray()
	{
		T[] array = new T[currentSize];
		Array.Copy( list, array, currentSize );
		return array;
	}

	/// <summary>
	/// Returns the live buffer itself, so its length is Capacity and not Count.
	/// </summary>
	public T[] FullArray()
	{
		return list;
	}
}
